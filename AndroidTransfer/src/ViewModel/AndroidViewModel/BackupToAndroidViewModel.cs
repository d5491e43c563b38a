/*
 * Moves an iTunes or iCloud backup onto an Android device in up to three stages: download (iCloud
 * only), analysis and transfer. StartBackupToAndroid sends iTunes backups straight to
 * GetTransferData(1). iCloud backups are downloaded on a background thread and then analysed
 * through AnalysisBackup, whose completion event calls GetTransferData. GetTransferData builds
 * ImportAndroidTempData lists and hands them to TransferData, which runs AndroidImportViewModel.
 * Each stage writes its number to TransferRestartManager.stopStep, and the paths shown end in
 * TransferComplete, which swaps in the completion view. Pause, continue and stop share isPause,
 * IsSkip and an AutoResetEvent that CheckThreadState blocks on between items.
 */
using AndroidTransfer.iCloud;
using AndroidTransfer.Model;
using AndroidTransfer.Model.BackupModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.TransferReStart;
using AndroidTransfer.Utilities.ViewCaches;
using AndroidTransfer.View.ViewControl;
using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.View.ViewControl.MergeClone;
using AndroidTransfer.ViewModel.AndroidViewModel.Backup;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToPCVM;
using AndroidTransfer.ViewModel.WindowViewModel;
using CommonModelLibrary.Model;
using iOS9iCloud;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ToolsHelper;
using ToolsHelper.GoogleTracing;
using ToolsHelper.PhotoTool;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using FunctionInvoke = AndroidTransfer.Utilities.FunctionInvoke;

namespace AndroidTransfer.ViewModel.AndroidViewModel
{
    public class BackupToAndroidViewModel : ImportViewModelBase
    {
        /// <summary>
        /// Starts unsignalled. CheckThreadState waits on it while isPause is set, and each Set from
        /// ThreadContinue or ThreadStop releases one waiter. A Set with no waiter leaves it
        /// signalled, so the next wait returns at once.
        /// </summary>
        private AutoResetEvent resetEvent = new AutoResetEvent(false);
        private ToAndroidSourceType sourceType;
        /// <summary>
        /// 分析备份VM
        /// </summary>
        private AnalysisBackup analysisVM = null;
        /// <summary>
        /// 选中的备份
        /// </summary>
        public BackupDataModel selectBackup = null;
        /// <summary>
        /// 目标设备
        /// </summary>
        public ARDeviceInfo targetDevice = null;
        /// <summary>
        /// 传输进度控件
        /// </summary>
        public TransferingControl transferControl = null;
        /// <summary>
        /// 菜单集合
        /// </summary>
        public List<MenuItemModel> selectMenuItem = null;
        /// <summary>
        /// Stepped back by OnBackViewCommand when the user returns.
        /// </summary>
        public ToAndroidDetailViewModel toAndroidDetailVM = null;
        /// <summary>
        /// icloud9 login
        /// </summary>
        private iCloud9Login icloud9Login = null;
        /// <summary>
        /// iCloud 客户端对象
        /// </summary>
        private iCloudClient iClientItem = null;

        /// <summary>
        /// 下载备份线程
        /// </summary>
        private Thread DownloadBackupThread = null;

        /// <summary>
        /// 是否正在下载备份
        /// </summary>
        private bool isDownloadBackup = false;

        /// <summary>
        /// 传输进度VM
        /// </summary>
        private AndroidImportViewModel androidImportViewModel = null;


        /// <summary>
        ///是否处于暂停状态
        /// </summary>
        private bool isPause = false;

        /// <summary>
        /// 是否处于等待状态
        /// </summary>
        private bool isWatting = false;

        /// <summary>
        /// 由于是icloud备份，所以进度条要根据实际情况进行分配，
        /// iCloud设备。步骤 1，下载备份， 2，分析备份，3 传输数据
        /// iTUnes 不需要下载，则总步骤为2
        /// </summary>
        private int currentTotalStep = 0;
        /// <summary>
        /// Created by StartAnalysisProgress and released by StopAnalysisProgress.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Share of the progress ring for each stage. CalculateProgress resets these for the
        /// current step count, for example 0.4, 0.3 and 0.3 for three steps.
        /// </summary>
        private double backupProgress = 0.4;
        private double analysisProgress = 0.3;
        private double transferProgress = 0.3;
        private double aProgress = 0;
        /// <summary>
        /// Amount Timer_Tick adds to analysisProgress on each tick.
        /// </summary>
        private double aF = 0.1;

        /// <summary>
        /// 备份到安卓构造函数
        /// </summary>
        /// <param name="type"></param>
        /// <param name="backup"></param>
        /// <param name="device"></param>
        /// <param name="analysisViewModel"></param>
        public BackupToAndroidViewModel(ToAndroidSourceType type, BackupDataModel backup, ARDeviceInfo device, AnalysisBackup analysisViewModel)
        {
            // Clears earlier restart data and registers this instance as
            // TransferRestartManager.backupToAndroidVM.
            TransferRestartManager.GetInstance().ClearData();
            sourceType = type;
            this.targetDevice = device;
            this.selectBackup = backup;
            this.analysisVM = analysisViewModel;
            RadioNotification.getInstence().DisconnectAllDeviceEvent += new RadioNotification.DisconnectAllDeviceHandler(BackupToAndroidViewModel_DisconnectAllDeviceEvent);
            TransferRestartManager.GetInstance().backupToAndroidVM = this;
        }

        /// <summary>
        /// Returns for non-Android tabs, empty serials, or a serial that differs from the target
        /// device's. The comparison ignores case.
        /// </summary>
        private void BackupToAndroidViewModel_DisconnectAllDeviceEvent(MenuTabEnum disConnectedType, string seriaNumber)
        {
            if (disConnectedType != MenuTabEnum.AndroidDevice || string.IsNullOrEmpty(seriaNumber))
            {
                return;
            }
            if (targetDevice.SerialNumber.ToLower() != seriaNumber.ToLower())
            {
                return;
            }
        }
        #region 正常备份到安卓
        /// <summary>
        /// Runs the work on a thread named ThreadBackupToAndroid. For iCloud it starts a further
        /// background thread and keeps its handle so ThreadStop can abort it.
        /// </summary>
        public void StartBackupToAndroid()
        {
            this.IsTransferComplete = false;
            this.TransferingTitle = string.Format(LanguageResManager.GetResourceValue("ToDevice_Message_Title"), targetDevice.DeviceName);
            this.WarnTips = LanguageResManager.GetResourceValue("TransferDevice_Message_Caution");
            FunctionInvoke.InvokeByThread(() =>
            {
                if (selectBackup.IsiTunes)
                {
                    GetTransferData(1);
                }
                else
                {
                    // The wait animation stays on until the first download progress report turns
                    // it off.
                    AnimationWaite(true);
                    this.DownloadBackupThread = new Thread(new ThreadStart(() =>
                    {
                        DownloadiCloudBackup();
                    }));
                    this.DownloadBackupThread.Name = ("ThreadDownloadBackup");
                    this.DownloadBackupThread.IsBackground = true;
                    this.DownloadBackupThread.Start();
                }
            }, "ThreadBackupToAndroid");
        }

        /// <summary>
        /// 下载icloud9备份
        /// </summary>
        private void DownloadiCloudBackup()
        {
            // Stage 1 (download). isDownloadBackup tells ThreadStop that a download thread may
            // need aborting.
            TransferRestartManager.GetInstance().stopStep = 1;
            isDownloadBackup = true;
            TransferMsg = LanguageResManager.GetResourceValue("BackupToAndtoid_Title_DownloadBackup");
            CurrTranferFile = LanguageResManager.GetResourceValue("BackupToAndtoid_Description_DownloadBackup_Downloading");
            var cloudBackup = selectBackup as iCloudBackupItemViewModel;
            // A selection that is not an iCloudBackupItemViewModel ends the flow immediately, with
            // the retry button hidden.
            if (cloudBackup == null)
            {
                LogMessager.WriteInfo("Backup to android: select icloud backup is null");
                TransferRestartManager.GetInstance().IsShowReTryButton = false;
                TransferComplete();
                return;
            }
            var downloadSuccessful = false;//是否下载成功
            // A download is attempted only when File.Exists on FolderPath is false. Otherwise
            // downloadSuccessful stays false and the flow ends in TransferComplete.
            if (!File.Exists(cloudBackup.FolderPath))
            {
                // There are two download clients. iCloudClient handles non-iCloud9 backups and the
                // iCloud9Login singleton handles iCloud9 ones. Both report through the same three
                // handlers.
                if (!cloudBackup.IsCloud9)
                {
                    this.iClientItem = cloudBackup.ICloudClient;
                    iClientItem.DownloadProgressEvent += new iCloudClient.DownloadProgressHandler(iCloudDownloadProgressEvent);
                    iClientItem.DownloadErrorEvent += new iCloudClient.DownloadErrorHandler(iCloudDownloadErrorEvent);
                    iClientItem.StartDownloadEvent += new iCloudClient.StartDownloadHandler(iCloudDownloadStartDownloadEvent);
                    try
                    {
                        string tempSaveFolder = Tools.GetTempOfiCloud(iClientItem.AppleID);
                        // With no temp folder, the retry button is hidden and downloadSuccessful
                        // stays false, which leads to TransferComplete.
                        if (string.IsNullOrEmpty(tempSaveFolder))
                        {
                            TransferRestartManager.GetInstance().IsShowReTryButton = false;
                            LogMessager.WriteInfo("Backup to android: get download save folder failed.");
                        }
                        else
                        {
                            string newFileFolderPath = "";
                            // DownloadBackup returns a success flag and writes the saved folder by
                            // ref. The folder is stored on the backup so analysis reads the
                            // downloaded copy.
                            downloadSuccessful = iClientItem.DownloadBackup(cloudBackup.GetiCloudBackup(), null, tempSaveFolder, ref newFileFolderPath);
                            cloudBackup.FolderPath = newFileFolderPath;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception is passed to the error handler as the localized message
                        // plus the exception text, and downloadSuccessful stays false.
                        string msg = LanguageResManager.GetResourceValue("HintMessage_DownloadCloudBackup"); ;
                        msg += ", " + ex.Message;
                        this.iCloudDownloadErrorEvent(msg);
                        LogMessager.WriteInfo("Backup to android: download icloud backup failed, messgae: " + ex.Message);
                    }
                    // Removal with a new delegate works because delegates compare equal by target
                    // and method. This keeps repeated runs from stacking handlers on the shared
                    // client.
                    this.iClientItem.DownloadProgressEvent -= new iCloudClient.DownloadProgressHandler(iCloudDownloadProgressEvent);
                    this.iClientItem.DownloadErrorEvent -= new iCloudClient.DownloadErrorHandler(iCloudDownloadErrorEvent);
                    this.iClientItem.StartDownloadEvent -= new iCloudClient.StartDownloadHandler(iCloudDownloadStartDownloadEvent);
                }
                else
                {
                    string newFileFolderPath = "";
                    // For iCloud9, success is judged only by whether a non-empty folder path comes
                    // back.
                    this.icloud9Login = iCloud9Login.getInstence();
                    this.icloud9Login.InitiCloud(cloudBackup.cloudID);
                    this.icloud9Login.StartDonwloadEvent += new iCloud9Login.StartDonwloadHandler(iCloudDownloadStartDownloadEvent);
                    this.icloud9Login.DonwloadProgressEvent += new iCloud9Login.DonwloadProgressHandler(iCloudDownloadProgressEvent);
                    this.icloud9Login.DonwloadErrorEvent += new iCloud9Login.DonwloadErrorHandler(iCloudDownloadErrorEvent);

                    //下载备份数据
                    icloud9Login.DownloadiCloudBackup(cloudBackup._icloudDeviceBackupItem, ref newFileFolderPath);

                    this.icloud9Login.StartDonwloadEvent -= new iCloud9Login.StartDonwloadHandler(iCloudDownloadStartDownloadEvent);
                    this.icloud9Login.DonwloadProgressEvent -= new iCloud9Login.DonwloadProgressHandler(iCloudDownloadProgressEvent);
                    this.icloud9Login.DonwloadErrorEvent -= new iCloud9Login.DonwloadErrorHandler(iCloudDownloadErrorEvent);

                    cloudBackup.FolderPath = newFileFolderPath;
                    if (!string.IsNullOrEmpty(newFileFolderPath))
                    {
                        downloadSuccessful = true;
                    }
                }
            }
            // Cleared before branching, so a later ThreadStop no longer tries to abort the
            // download thread.
            this.isDownloadBackup = false;
            // A successful download moves to analysis with 3 steps. Any failure goes straight to
            // completion.
            if (downloadSuccessful)
            {
                //分析数据
                AnalysisiCloudBackupData(3);
            }
            else
            {
                TransferComplete();
            }
        }
        /// <summary>
        /// 分析icloud备份
        /// </summary>
        /// <param name="transferStep">传输步骤。icloud 3步，iTunes 2步</param>
        public void AnalysisiCloudBackupData(int transferStep)
        {
            // Starts the analysis timer and moves the ring to the start of stage 2. For 3 steps,
            // CalculateProgress(3, 0, 2) gives 0.4 × 360 = 144.
            StartAnalysisProgress();
            CalculateProgress(transferStep, 0, 2);
            // Stage 2 (analysis).
            TransferRestartManager.GetInstance().stopStep = 2;
            TransferMsg= LanguageResManager.GetResourceValue("BackupToAndtoid_Title_AnalysisData");
            CurrTranferFile = LanguageResManager.GetResourceValue("BackupToAndtoid_Description_DownloadBackup_GetInfo");
            // Replaces the AnalysisBackup passed to the constructor with a new one built from the
            // current selection. The flow continues only through AnalysisCompleteEvent.
            analysisVM = new AnalysisBackup(selectBackup, selectMenuItem, null);
            analysisVM.AnalysisCompleteEvent += AnalysisVM_AnalysisCompleteEvent;
            analysisVM.StartAnalysis();
        }

        /// <summary>
        /// Stops the timer and marks analysis complete. For iCloud, 0.4 + 1 × 0.3 = 0.7 gives 252;
        /// for iTunes the ring is set to 1 × 360 directly. The same step count is then passed to
        /// GetTransferData.
        /// </summary>
        private void AnalysisVM_AnalysisCompleteEvent()
        {
            StopAnalysisProgress();
            CalculateProgress(selectBackup.IsiTunes ? 2 : 3, 1, 2);
            GetTransferData(selectBackup.IsiTunes ? 2 : 3);
        }
        #region icloud 下载事件
        private void iCloudDownloadStartDownloadEvent(long totalSize)
        {
            // Shows the total size with 0 bytes completed.
            CurrTranferFile = string.Format(LanguageResManager.GetResourceValue("BackupToAndtoid_Title_StartDownloadBackup"),
                CommonTools.GetFileSizeString(totalSize, 2), CommonTools.GetFileSizeString(0, 2));
        }

        private void iCloudDownloadErrorEvent(string message)
        {
        }

        /// <summary>
        /// Fraction is rounded to 2 decimals. For example, 300 of 400 MB gives 0.75, and step 1 of
        /// 3 gives 0.75 × 0.4 = 0.3, which maps to 108 on the ring.
        /// </summary>
        private void iCloudDownloadProgressEvent(long completeSize, long totalSize)
        {
            string total = CommonTools.GetFileSizeString(totalSize, 2);
            string complete = CommonTools.GetFileSizeString(completeSize, 2);
            CurrTranferFile = string.Format(LanguageResManager.GetResourceValue("BackupToAndtoid_Title_StartDownloadBackup"), total, complete);
            double calculatPrg = Math.Round(Convert.ToDouble(completeSize) / Convert.ToDouble(totalSize), 2);
            // The first progress report turns off the wait animation started in
            // StartBackupToAndroid.
            AnimationWaite(false);
            CalculateProgress(3, calculatPrg, 1);
        }
        #endregion
        /// <summary> 
        /// 获取 有效传输的数据,转换HIEC 图片,获取子类型集合,组装数据到集合
        /// </summary>
        public void GetTransferData(int transferStep)
        {
            // Stage 3 (preparation). Moves the ring to the start of the transfer share and resets
            // result data and counters before building one ImportAndroidTempData per usable menu
            // item.
            CalculateProgress(transferStep, 0, 3);
            TransferRestartManager.GetInstance().stopStep = 3;
            ResultDataManager.getInstence().ReleaseResultData();
            this.TotalCount = 0;
            this.SuccessCount = 0;
            TransferMsg = LanguageResManager.GetResourceValue("BackupToAndtoid_Title_PrepareTransfering");
            CurrTranferFile = "";
            List<ImportAndroidTempData> tempDataList = new List<ImportAndroidTempData>();

            foreach (var item in selectMenuItem)
            {
                //google
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.ViewModelEnum, string.Format("{0} 1 Click to Android Start", this.sourceType.ToString()), item.MenuItemName.ToString());
                // The analytics call above runs even for items with a zero count. Those items are
                // then skipped and do not add to TotalCount.
                if (item.CountNumber == 0)
                {
                    continue;
                }
                CurrTranferFile = "";
                // Pause point between menu items.
                this.CheckThreadState();
                // Items without a BackViewModel are skipped. For the others, TotalCount grows by
                // CountNumber.
                if (item.BackViewModel != null)
                {
                    this.TotalCount += item.CountNumber;
                    ImportAndroidTempData tempData = new ImportAndroidTempData();
                    tempData.ItemCategory = item.ItemCategory;
                    tempData.TransferData = item.BackViewModel.GetTransferData();
                    tempData.IsiCloudData = true;

                    // Only the two photo categories get per-file handling. Other categories keep
                    // TransferData as is, with ImportDatas left null.
                    switch (item.ItemCategory)
                    {
                        case MenuItemCategory.PhotoVideo:
                        case MenuItemCategory.PhotoLibrary:
                            //照片数据需要进行格式转换，sortclass是ios9备份的格式，检查里面是否属于媒体类型，
                            //然后转换到tempData里面急需路径并转换数据格式
                            if (tempData.TransferData != null)
                            {
                                // PhotoVideo files are recorded as Movies when they fail.
                                MenuItemCategory sourceDataType = item.ItemCategory;
                                if (sourceDataType == MenuItemCategory.PhotoVideo)
                                {
                                    sourceDataType = MenuItemCategory.Movies;
                                }
                                foreach (var transferItem in tempData.TransferData)
                                {
                                    this.CheckThreadState();
                                    // On stop, files already collected and every item from the
                                    // current one onward are recorded as failed in
                                    // TransferRestartManager. The loop for this category then
                                    // ends.
                                    if (IsSkip)
                                    {
                                        if (tempData.ImportDatas != null)
                                        {
                                            foreach (string info in tempData.ImportDatas)
                                            {
                                                TransferRestartManager.GetInstance().AddFailedData(sourceDataType, info);
                                            }
                                        }
                                        for (int index = tempData.TransferData.IndexOf(transferItem); index < tempData.TransferData.Count; index++)
                                        {
                                            TransferRestartManager.GetInstance().AddFailedData(sourceDataType, tempData.TransferData[index]);
                                        }
                                        break;
                                    }
                                    if (tempData.ImportDatas == null)
                                    {
                                        tempData.ImportDatas = new List<string>();
                                    }
                                    string filePath = transferItem as string;
                                    string extension = System.IO.Path.GetExtension(filePath);
                                    // HEIC files from PhotoLibrary are converted to JPG in the
                                    // same directory, with a case-insensitive extension check. If
                                    // conversion returns an empty path, the original file is kept.
                                    if (item.ItemCategory == MenuItemCategory.PhotoLibrary)
                                    {
                                        if ((extension?.ToLower().Contains("heic")) == true)
                                        {
                                            CurrTranferFile = string.Format(LanguageResManager.GetResourceValue("DownloadListPageImportConvertTips"),
                                                System.IO.Path.GetFileName(filePath));
                                            string jpgPath = HEIFHelper.Heic2Jpg(extension, filePath,
                                                System.IO.Path.GetFileNameWithoutExtension(filePath), new System.IO.FileInfo(filePath).DirectoryName);
                                            if (!string.IsNullOrEmpty(jpgPath))
                                            {
                                                filePath = jpgPath;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // PhotoVideo data is relabelled as Movies before it is
                                        // handed to the importer.
                                        tempData.ItemCategory = MenuItemCategory.Movies;
                                    }
                                    tempData.ImportDatas.Add(filePath);
                                }
                            }
                            break;
                    }
                    tempDataList.Add(tempData);
                }
            }
            // For iCloud only, an empty list sets stopStep 4, zeroes the counts, shows a notice
            // and completes. An empty iTunes list still goes on to TransferData.
            if (!this.selectBackup.IsiTunes && tempDataList.Count == 0)
            {
                TransferRestartManager.GetInstance().stopStep = 4;
                this.TotalCount = 0;
                this.SuccessCount = 0;
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("HintMessage_BackupDataIsNull"));
                TransferComplete();
                return;
            }
            TransferData(tempDataList, transferStep);
        }

        /// <summary>
        /// 传输数据
        /// </summary>
        /// <param name="importData"></param>
        /// <param name="transferStep">传输步骤。icloud 3步，iTunes 2步</param>
        public void TransferData(List<ImportAndroidTempData> importData, int transferStep)
        {
            // Normal path: stage 4. Handlers are attached before StartProgress, removed after it
            // returns, and SuccessCount is copied from the importer at that point.
            if (!IsSkip)
            {
                CalculateProgress(transferStep, 0, 3);
                CheckThreadState();
                TransferRestartManager.GetInstance().stopStep = 4;
                androidImportViewModel = new AndroidImportViewModel(importData, targetDevice);
                androidImportViewModel.ImportDownLoadProgressValueEvent += new AndroidImportViewModel.ImportDownLoadProgressValueHandler(AndroidImportViewModel_ImportDownLoadProgressValueEvent);
                androidImportViewModel.ImportDownLoadErrorEvent += new AndroidImportViewModel.ImportDownLoadErrorHandler(AndroidImportViewModel_ImportDownLoadErrorEvent);
                androidImportViewModel.ImportDownLoadMessageEvent += new AndroidImportViewModel.ImportDownLoadMessageHandler(AndroidImportViewModel_ImportDownLoadMessageEvent);
                androidImportViewModel.TransferTitleEvent += AndroidImportViewModel_TransferTitleEvent;
                androidImportViewModel.StartProgress();
                androidImportViewModel.ImportDownLoadProgressValueEvent -= new AndroidImportViewModel.ImportDownLoadProgressValueHandler(AndroidImportViewModel_ImportDownLoadProgressValueEvent);
                androidImportViewModel.ImportDownLoadErrorEvent -= new AndroidImportViewModel.ImportDownLoadErrorHandler(AndroidImportViewModel_ImportDownLoadErrorEvent);
                androidImportViewModel.ImportDownLoadMessageEvent -= new AndroidImportViewModel.ImportDownLoadMessageHandler(AndroidImportViewModel_ImportDownLoadMessageEvent);
                androidImportViewModel.TransferTitleEvent -= AndroidImportViewModel_TransferTitleEvent;
                this.SuccessCount = androidImportViewModel.SuccessCount;
            }
            else
            {
                // Stop path: nothing is sent. PhotoLibrary and Movies entries are recorded as
                // failed from ImportDatas, and all other categories from TransferData. IsSkip is
                // then cleared.
                foreach(ImportAndroidTempData temp in importData)
                {
                    if (temp.ItemCategory == MenuItemCategory.PhotoLibrary || temp.ItemCategory == MenuItemCategory.Movies)
                    {
                        foreach (string info in temp.ImportDatas)
                        {
                            TransferRestartManager.GetInstance().AddFailedData(temp.ItemCategory, info);
                        }
                    }
                    else
                    {
                        foreach (object info in temp.TransferData)
                        {
                            TransferRestartManager.GetInstance().AddFailedData(temp.ItemCategory, info);
                        }
                    }
                }
                IsSkip = false;
            }

            TransferComplete();
        }

        private void AndroidImportViewModel_TransferTitleEvent(string title)
        {
            TransferMsg = title;
        }

        private void AndroidImportViewModel_ImportDownLoadMessageEvent(string message)
        {
            CurrTranferFile = message;
        }

        private void AndroidImportViewModel_ImportDownLoadErrorEvent()
        {
        }

        /// <summary>
        /// progressValue is a percentage and totalStep 0 reuses the last step count. For iCloud, 50
        /// gives 0.4 + 0.3 + 0.5 × 0.3 = 0.85, which is 306 on the ring. For iTunes it gives 0.5 ×
        /// 360 = 180.
        /// </summary>
        private void AndroidImportViewModel_ImportDownLoadProgressValueEvent(double progressValue, bool isTransferToDevice)
        {
            AnimationWaite(false);
            CalculateProgress(0, progressValue/100, 3);
        }

        /// <summary>
        /// Clears IsSkip and the wait animation, then sleeps 500 ms on the calling thread. On the
        /// UI thread it clears the transfer flags and shows the completion control with
        /// SuccessCount out of TotalCount. transferControl is used without a null check here, so it
        /// must be assigned before the flow starts.
        /// </summary>
        private void TransferComplete()
        {
            this.IsSkip = false;
            AnimationWaite(false);
            IsTransferComplete = true;
            Thread.Sleep(500);
            FunctionInvoke.InvokeByMainThread(() =>
            {
                var programCaches = ProgramCaches.getInstence();
                var mainWindowViewModel = ProgramCaches.getInstence().MainWindowVM;
                if (mainWindowViewModel != null)
                {
                    mainWindowViewModel.IsTransferComplete = true;
                    mainWindowViewModel.IsTransfering = false;
                }
                programCaches.IsTransfering = (false);
                programCaches.IsCloneAndroidDevice = (false);
                TransferCompleteControl transferCompleteControl = new TransferCompleteControl();
                TransferCompleteViewModel transferCompleteVM = new TransferCompleteViewModel(SuccessCount, TotalCount, AllExportTypeEnum.iCloudToDevice, targetDevice?.DeviceName);
                transferCompleteVM.VisibilityCancelBtn = Visibility.Visible;
                var transfertype = "Transfer_Complete_ICloud";
                // The completion image key depends on the source type: ICloud unless the source is
                // iTunesBackup.
                if (this.sourceType == ToAndroidSourceType.iTunesBackup)
                {
                    transfertype = "Transfer_Complete_ITunesBackup";
                }
                transferCompleteVM.SetCurrentImg(transfertype);
                transferCompleteControl.DataContext = transferCompleteVM;
                this.transferControl.AnimationComplete(transferCompleteControl, true);
            });
        }
        #endregion
        #region 传输按钮相关

        /// <summary>
        /// 点击返回
        /// </summary>
        public void OnBackViewCommand()
        {
            // Steps the detail view back and collapses the menu panel of the cached
            // move-to-Android view before closing the transfer view.
            this.toAndroidDetailVM?.OnLastStepCommand(false);
            var iOSMoveToAndroidControl = CacheControlManger.getInstence().GetContentControl(ControlViewEnum.MoveToAndroidView) as IOSMoveToAndroidControl;
            if (iOSMoveToAndroidControl?.DataContext is IOSMoveToAndroidViewModel)
            {
                iOSMoveToAndroidControl.AnimationChooseMenuItemPanel(false, null);
            }
            ProgramCaches.getInstence().MainWindowObject?.CloseTransferControlView();
        }

        /// <summary>
        /// Sets isPause first so the next CheckThreadState blocks, then forwards the pause to the
        /// importer.
        /// </summary>
        public void ThreadPause()
        {
            isPause = true;
            this.PauseCommand();
            if(this.androidImportViewModel != null)
            {
                this.androidImportViewModel.PauseCommand();
            }
        }
        /// <summary>
        /// Clears isPause before Set. This way a released worker does not block again at its next
        /// check.
        /// </summary>
        public void ThreadContinue()
        {
            isPause = false;
            this.ResetThread();
            resetEvent.Set();
            if (this.androidImportViewModel != null)
            {
                this.androidImportViewModel.ResetThread();
            }
        }
        /// <summary>
        /// Sets IsSkip before releasing a paused worker so its loops see the stop. If a download is
        /// running, that thread is aborted and the flow completes with stopStep 1. A failed abort
        /// also completes.
        /// </summary>
        public void ThreadStop()
        {
            IsSkip = true;
            isPause = false;
            SkipCommand();
            resetEvent.Set();
            analysisVM?.StopAnalysisItem();
            if (this.androidImportViewModel != null)
            {
                this.androidImportViewModel.SkipCommand();
            }
            try
            {
                if (isDownloadBackup && DownloadBackupThread.IsAlive)
                {
                    DownloadBackupThread?.Abort();
                    TransferRestartManager.GetInstance().stopStep = 1;
                    TransferComplete();
                }
            }
            catch (Exception e)
            {
                TransferRestartManager.GetInstance().stopStep = 1;
                TransferComplete();
                LogMessager.WriteInfo("Backup to android: abort thread failed, message: " + e.Message);
            }
        }

        /// <summary>
        /// Blocks the calling worker while paused, until ThreadContinue or ThreadStop signals the
        /// event.
        /// </summary>
        public void CheckThreadState()
        {
            if (isPause)
            {
                this.resetEvent.WaitOne();
            }
        }

        /// <summary>
        /// Returns without dispatching when the requested state matches the current one. Starting
        /// the wait animation fills the ring to 360.
        /// </summary>
        private void AnimationWaite(bool isWait)
        {
            if (isWatting == isWait)
            {
                return;
            }
            isWatting = isWait;
            FunctionInvoke.InvokeByMainThread(() =>
            {
                if (!isWait)
                {
                    transferControl?.StopWaitAnimation();
                    return;
                }
                else
                {
                    TransferProgress = 360;
                    transferControl?.StartWaitAnimation();
                }
            });
        }
        /// <summary>
        /// 计算进度显示条
        /// </summary>
        /// <param name="progress">进度</param>
        /// <param name="step">当前整个操作的第几步</param>
        private void CalculateProgress(int totalStep, double progress, int step)
        {
            // iTunes ignores the stage weights and maps progress directly onto 360, so 0.5 gives
            // 180.
            if(selectBackup.IsiTunes)
            {
                TransferProgress = progress*360;
                return;
            }
            // 0 means reuse the last remembered step count; any other value is remembered for
            // later calls.
            if (totalStep == 0)
            {
                totalStep = currentTotalStep;
            }
            else
            {
                currentTotalStep = totalStep;
            }
            //3步
            if (totalStep == 3)//icloud
            {
                backupProgress = 0.4;
                analysisProgress = 0.3;
                transferProgress = 0.3;
            }
            else if (totalStep == 2)//这里是itunes 只有就分析和传输
            {
                backupProgress = 0;
                analysisProgress = 0.4;
                transferProgress = 0.6;
            }
            else if (totalStep == 1)
            {
                backupProgress = 0;
                analysisProgress = 0;
                transferProgress = 1;
            }
            double calculatePrg = 0;
            // The value adds the shares of completed stages to this stage's fraction. For example,
            // 3 steps, step 2 and progress 0.5 give 0.4 + 0.15 = 0.55, which is 198. Only step 1
            // clamps progress to 1.
            switch (step)
            {
                case 1://下载进度
                    {
                        if (progress > 1)
                        {
                            progress = 1;
                        }
                        calculatePrg = progress * backupProgress;
                        break;
                    }
                case 2://分析进度
                    {
                        calculatePrg = backupProgress + (progress * analysisProgress);
                        break;
                    }
                case 3://传输进度
                    {
                        calculatePrg = backupProgress + analysisProgress + (progress * transferProgress);
                        break;
                    }
            }
            TransferProgress = calculatePrg * 360;
        }

        /// <summary>
        /// Creates a new timer on each call. Every 2 seconds it adds aF to analysisProgress.
        /// </summary>
        private void StartAnalysisProgress()
        {
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            this.analysisProgress += aF;
        }

        /// <summary>
        /// Safe to call when no timer exists; it detaches the handler before stopping.
        /// </summary>
        private void StopAnalysisProgress()
        {
            if (timer != null)
            {
                timer.Tick -= new EventHandler(Timer_Tick);
                timer.Stop();
                timer = null;
            }
        }

        #endregion
    }
}
