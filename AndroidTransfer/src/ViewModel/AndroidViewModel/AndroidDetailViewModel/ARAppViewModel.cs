/*
 * Lists the apps installed on a connected Android device through an HttpApp connection and drives
 * the app screen's operations: search, export of APKs to the PC, import and install of APKs,
 * uninstall, and icon loading. The constructor starts a background load that queries the device,
 * fills both the unfiltered cacheList and the bound APPList on the UI dispatcher, then fetches
 * icons on another thread. Each transfer subscribes handlers to _httpApp events, makes one
 * blocking call, then unsubscribes, and the handlers add to successCount as results arrive. Icons
 * requested by the view are pushed onto a stack and served by one long-lived worker thread that
 * waits on mEvent when the stack is empty. UI-bound state is only changed through
 * Application.Current.Dispatcher, and each dispatcher step is skipped when Application.Current is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using AdHttpCommLibrary.Communicate.Apk;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.View;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using CommonModelLibrary.Model;
using ToolsHelper;
using ToolsHelper.GoogleTracing;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    /// <summary>
    /// The app screen of the Android detail area; it also serves the refresh and install/uninstall
    /// actions through the two interfaces it implements.
    /// </summary>
    public class ARAppViewModel : DetailManagerBase, IRefreshAndDel, IInstallAndUninstall
    {
        /// <summary>
        /// Device connection used for queries, transfers, installs, uninstalls and thumbnails. It
        /// is created on the first load only if it is still null, from menuItemModel.IPAddressPort,
        /// and the same object is reused afterwards, including after DisposeAndroidCommunicate.
        /// </summary>
        public HttpApp _httpApp;
        public ARAppControl viewControl;
        /// <summary>
        /// Raw result of the last device query. RemoveCollection also prunes it when an uninstall
        /// reports a package as removed.
        /// </summary>
        private List<HttpAppModel> data;
        /// <summary>
        /// Fallback icon used by the GetAppIconFromAPK worker when a thumbnail cannot be decoded.
        /// </summary>
        private BitmapSource defaultAppImage;
        public List<AndroidAppDataModel> cachesAppList;
        private bool _isMenuItemEnable;

        private DeleteProgressWindow installWindow;
        /// <summary>
        /// APK paths walked by installWindow_LoadSucessEvent, one install call per entry.
        /// </summary>
        private List<String> ARAppInstalled; 
        /// <summary>
        /// True only while the install loop is running; InstallWindow_Closed reads it to decide
        /// whether closing the window should request a skip.
        /// </summary>
        private Boolean isInstalling = false;

        /// <summary>
        /// Progress window for the current uninstall, created after each confirmation and updated
        /// through SetDeleteTip.
        /// </summary>
        private DeleteProgressWindow unInstallWindow;
        /// <summary>
        /// Apps chosen for the current uninstall. StartUnInstallApp sets it, the uninstall thread
        /// reads it and sets it back to null when done.
        /// </summary>
        private List<AndroidAppDataModel> ARAppDeleted;

        /// <summary>
        /// Full, unfiltered app list. SearchData filters from it, export-all reads from it, and
        /// RemoveCollection keeps it in step with APPList after uninstalls.
        /// </summary>
        private List<AndroidAppDataModel> cacheList = new List<AndroidAppDataModel>();
        /// <summary>
        /// The icon worker thread. Null means no worker is running: LoadAppIcon starts one in that
        /// case, and StopLoadImageThread sets it back to null.
        /// </summary>
        private Thread _loadThumnailThread;
        /// <summary>
        /// Static, so every instance shares this lock; it guards every read and change of
        /// _stackUrl.
        /// </summary>
        private static readonly object thumbnailUrlLock = new object();

        /// <summary>
        /// The collection the view binds to. SearchData replaces it with a new collection rather
        /// than editing it, so the setter raises the change notification that lets the binding pick
        /// up the new instance.
        /// </summary>
        public ObservableCollection<AndroidAppDataModel> APPList
        {
            get { return _appList; }
            set
            {
                _appList = value;
                OnPropertyChanged("APPList");
            }
        }

        /// <summary>
        /// Maps an APK path to whether that file is a temporary copy to delete after the import. It
        /// is cleared at the start of each import, and after Import returns every path whose value
        /// is true is deleted.
        /// </summary>
        private Dictionary<string, bool> _installList = new Dictionary<string, bool>();
        private ObservableCollection<AndroidAppDataModel> _appList = new ObservableCollection<AndroidAppDataModel>();

        /// <summary>
        /// The resource-built default image is created here on the constructing thread. InitAppData
        /// runs on its own thread, so the constructor returns before any apps have been loaded.
        /// </summary>
        public ARAppViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            defaultAppImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DefaultAppImage")));
            CreateNoDataControl();
            InitAppData();
        }

        /// <summary>
        /// Bound flag for menu items that need a selection; CheckMenuItemEnable sets it from
        /// GetSelectCount.
        /// </summary>
        public bool IsMenuItemEnable
        {
            get { return _isMenuItemEnable; }
            set
            {
                _isMenuItemEnable = value;
                OnPropertyChanged("IsMenuItemEnable");
            }
        }

        /// <summary>
        /// Runs the load on a new thread named AppThread. The finally block runs whether the load
        /// succeeds or throws, so the loading indicator is always hidden, buttons are re-enabled
        /// and the menu count matches APPList.
        /// </summary>
        private void InitAppData()
        {
            new Thread(() =>
            {
                try
                {
                    UpdateLoadDataProgress();
                    LoHttpApplicationTracks();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Load Android Application exception:" + ex.Message);
                }
                finally
                {
                    // Example: if the query returns nothing, APPList is empty, so CountNumber
                    // becomes 0, the count title key switches to DM_Connect_Nodata and the no-data
                    // view is shown.
                    menuItemModel.CountNumber = APPList == null ? 0 : APPList.Count;
                    if (menuItemModel.CountNumber > 0)
                    {
                        menuItemModel.CountVisibiliy = Visibility.Visible;
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        menuItemModel.itemMennCountTitleKey = "DM_Connect_Nodata";
                        IsHasData = Visibility.Visible;
                    }
                    IsDataLoading = Visibility.Collapsed;
                    SetDetailToolsBtnEnable(true);
                    menuItemModel.IsBtnEnabled = true;
                    menuItemModel.IsLoadComplete = true;
                    // Clearing IsRefreshData here lets the next Refresh call start a new load;
                    // Refresh returns at once while it is still true.
                    IsRefreshData = false;
                    CheckSelectCheckBoxState();
                }
            }) { Name = "AppThread", }.Start();
        }

        /// <summary>
        /// Called from worker threads, so the checkbox update is sent to the UI thread; Invoke
        /// blocks the caller until the three-state value has been applied.
        /// </summary>
        private void CheckSelectCheckBoxState()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (viewControl != null && viewControl.selectAllCheckBox != null)
                    {
                        viewControl.selectAllCheckBox.IsChecked = CheckSelectAllState();
                    }
                });
            }
        }

        /// <summary>
        /// Queries the device, rebuilds both lists on the UI thread, starts icon loading and
        /// refreshes the totals. Query errors are only logged, so a failed query leads to empty
        /// lists rather than an exception.
        /// </summary>
        private void LoHttpApplicationTracks()
        {
            IsDataLoading = Visibility.Visible;
            SetDetailToolsBtnEnable(false);
            try
            {
                LogMessager.WriteInfo("Query android App from apk");
                if (_httpApp == null)
                {
                    // Lazily created here, so any method that uses _httpApp depends on at least
                    // one load having run first.
                    _httpApp = new HttpApp(menuItemModel.IPAddressPort);
                }
                data = _httpApp.Query<List<HttpAppModel>>();
                if (data != null && data.Count > 0)
                {
                    LogMessager.WriteInfo("Query android App from apk end.count:" + data.Count);
                }
                else
                {
                    LogMessager.WriteInfo("Query android App from apk failed");
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query Device App Is Error. Exception:" + ex.Message);
            }

            if (Application.Current == null)
            {
                return;
            }
            // Both lists are cleared on the dispatcher because APPList is a bound
            // ObservableCollection, which must be changed on the UI thread, and cacheList must
            // stay in step with it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (APPList != null && APPList.Count > 0)
                {
                    APPList.Clear();
                }
                if (cacheList != null && cacheList.Count > 0)
                {
                    cacheList.Clear();
                }
            });

            if (data != null && data.Count >= 1)
            {
                // If the application is shutting down, the method returns here without calling
                // StatisticalData.
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // One default BitmapImage is shared by all models created in this pass, so
                    // every row has an icon before its thumbnail arrives.
                    BitmapSource defaultImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DefaultAppImage")));
                    foreach (HttpAppModel httpAppModel in data)
                    {
                        AndroidAppDataModel model = new AndroidAppDataModel(httpAppModel);
                        model.AppIcon = defaultImage;
                        cacheList.Add(model);
                        APPList.Add(model);
                    }
                    // Called inside the same dispatcher call after both lists are filled, so the
                    // snapshot taken by GetAPPImage contains every new model.
                    GetAPPImage();
                });
            }
            // Totals are computed from APPList after it has been rebuilt, or from the empty list
            // when the query returned nothing.
            StatisticalData();
        }

        /// <summary>
        /// Backing field for IsLoop; the icon worker keeps running while it is true.
        /// </summary>
        private bool _isLoop = true;
        /// <summary>
        /// Gets APK paths either from a drop (DropFilePathes) or from a multi-select file dialog.
        /// It then checks the device status asynchronously and, if the device is ready, opens an
        /// import view driven by a new AndroidImportViewModel. The drop flags are cleared right
        /// away so the next call uses the dialog.
        /// </summary>
        public override void AddData()
        {
            string[] ChooseFiles = null;
            if (IsDropImport)
            {
                if (DropFilePathes != null)
                {
                    ChooseFiles = DropFilePathes;
                }
                IsDropImport = false;
                DropFilePathes = null;
            }
            else
            {
                string filter = GetAppFilter();
                if (String.IsNullOrEmpty(filter))
                {
                    LogMessager.WriteInfo("Get app Filter Error.");
                    return;
                }
                ChooseFiles = ToolsHelperView.FileChooseDialog(filter, true);
            }

            // A cancelled dialog or an empty drop ends the import here and also clears
            // IsDropImport.
            if (ChooseFiles == null || ChooseFiles.Count() == 0)
            {
                IsDropImport = false;
                LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }

            // The count above the AddDataCount resource only triggers a notice; the import still
            // goes on with every chosen file. Example: with a limit of 50 and 60 files, the
            // message is shown and all 60 are passed on.
            if (ChooseFiles.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount"))),
                    ButtonType.Ok);
            }

            LogMessager.WriteInfo(String.Format("Import android {0} file count:{1}", menuItemModel.ItemCategory, ChooseFiles.Count()));
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.MainClick, EventAction.SINGLE, DetailOp.IMPORT, menuItemModel.ItemCategory.ToString(), ChooseFiles.Count());

            // When MoveToiOSVM is null, nothing is imported and no message is shown.
            MoveToiOSViewModel moveToIosVM = ProgramCaches.getInstence().MoveToiOSVM;
            if (moveToIosVM != null)
            {
                // The callback runs after the device check; only a true result creates the import
                // view model and hooks its completion and close events to this instance.
                moveToIosVM.CheckDeviceStatus(menuItemModel.IPAddressPort, ((sender, isRet) =>
                {
                    if (isRet)
                    {
                        androidTransferVM = new AndroidImportViewModel(ChooseFiles, menuItemModel.ItemCategory, this);
                        androidTransferVM.ImportCompletedEvent += transferVM_ImportCompletedEvent;
                        androidTransferVM.CloseExportViewEvent += transferVM_CloseExportViewEvent;
                        AndroidTransferExportControl androidExportControl = new AndroidTransferExportControl(menuItemModel);
                        androidExportControl.DataContext = androidTransferVM;
                        OnOpenTransferViewEvent(androidExportControl);
                    }
                }));
            }
        }

        /// <summary>
        /// Unhooks the close handler and drops the import view model before closing the transfer
        /// view. The completion handler is unhooked separately, in transferVM_ImportCompletedEvent.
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

        /// <summary>
        /// Reports the number of successful imports, unhooks itself, clears any drop state and
        /// reloads the list through Refresh so that newly installed apps appear.
        /// </summary>
        private void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.MainClick, EventAction.SINGLE, DetailOp.IMPORT, menuItemModel.ItemCategory.ToString(), successCount);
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

        public override void AddToiTunes(bool isAllExport) { }

        /// <summary>
        /// Always reports failure; uninstall goes through UnInstallApp instead.
        /// </summary>
        public bool Delete() { return false; }

        /// <summary>
        /// Exports the selected apps, or all of them, from the device to a folder on the PC.
        /// Counters are reset first because the success handler adds to successCount while
        /// _httpApp.Export blocks. After the export, progress is forced to 100 and the success and
        /// total counts are reported.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            isCreateFloderSuccess = true;
            copySize = 0.0;
            totalSize = 0;
            successCount = 0;
            currCount = 0;
            totalCount = 0;
            LogMessager.WriteInfo(String.Format("Transfer Android {0} to pc start!", menuItemModel.MenuItemName));
            OnTransferMessageEvent(String.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));

            // Returns null when nothing is selected; progress is still set to 100 so the transfer
            // view can finish.
            IEnumerable<AndroidAppDataModel> exportItems = GetOperationItems(isAllExport);
            if (exportItems == null || exportItems.Count() == 0)
            {
                LogMessager.WriteInfo("ExportItems App is empty.");
                OnTransferProgressEvent(100.0);
                return;
            }

            List<HttpAppModel> httpAppModelLists = new List<HttpAppModel>();
            foreach (AndroidAppDataModel androidAppDataModel in exportItems)
            {
                httpAppModelLists.Add(androidAppDataModel.Apptrack);
            }

            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.MainClick, EventAction.SINGLE, DetailOp.EXPORT, menuItemModel.ItemCategory.ToString(), exportItems.Count());

            DateTime startTime = DateTime.Now;
            string exportPath = "";
            // A drag export writes to the first dropped path. The flag is cleared before use so a
            // later export falls back to the category's default path.
            if (IsDragExport)
            {
                IsDragExport = false;
                if (DropFilePathes.Length > 0)
                {
                    exportPath = DropFilePathes[0];
                }
            }

            if (String.IsNullOrEmpty(exportPath))
            {
                exportPath = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);
                LogMessager.WriteInfo("Write export app path:" + exportPath);
            }

            if (_httpApp != null)
            {
                _httpApp.SingleTransferItemEvent += adAudio_SingleTransferItemEvent;
                _httpApp.TransferProgressEvent += adAudio_TransferProgressEvent;
                _httpApp.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;
                // Blocks until the export ends; during the call the three handlers forward item
                // names and progress and add to successCount.
                String exportResult = _httpApp.Export(exportPath, httpAppModelLists);
                LogMessager.WriteInfo(String.Format("Transfer android {0} result:{1}.", menuItemModel.MenuItemName, exportResult));
                _httpApp.SingleTransferItemEvent -= adAudio_SingleTransferItemEvent;
                _httpApp.TransferProgressEvent -= adAudio_TransferProgressEvent;
                _httpApp.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                // The connection is disposed after every export, but the same _httpApp object is
                // used again by later operations.
                _httpApp.DisposeAndroidCommunicate();
            }

            OnTransferProgressEvent(100.0);
            DateTime endTime = DateTime.Now;
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.MainClick, EventAction.SUCCESS, DetailOp.EXPORT, menuItemModel.ItemCategory.ToString(), successCount);
            LogMessager.WriteInfo(string.Format("Success transfed {0} Android '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();

            TimeSpan startTimeSpan = new TimeSpan(startTime.Ticks);
            TimeSpan endTimeSpan = new TimeSpan(endTime.Ticks);
            // Duration() makes the difference positive, so subtracting end from start still gives
            // the elapsed time; for example, a 12.5 second export logs 12.5.
            TimeSpan diff = startTimeSpan.Subtract(endTimeSpan).Duration();
            LogMessager.WriteInfo("Export Time:" + diff.TotalSeconds);
            LogMessager.WriteInfo(String.Format("Transfer Android {0} to pc end!", menuItemModel.MenuItemName));
        }

        public void CheckMenuItemEnable()
        {
            IsMenuItemEnable = GetSelectCount() > 0;
        }

        /// <summary>
        /// Adds the reported count on each successful callback. For example, (true, 3, 10) adds 3
        /// and (false, 3, 10) adds nothing.
        /// </summary>
        private void communicateContact_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
            {
                successCount += count;
            }
        }

        private void adAudio_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }

        private void adAudio_TransferProgressEvent(double progress)
        {
            OnTransferProgressEvent(progress);
        }

        /// <summary>
        /// Counts selections in APPList only, so apps hidden by the current search are not counted
        /// even if they are selected.
        /// </summary>
        public override int GetSelectCount()
        {
            int selectCount = 0;
            if (APPList != null && APPList.Count > 0)
            {
                foreach (AndroidAppDataModel app in APPList)
                {
                    if (app.IsSelected)
                    {
                        selectCount++;
                    }
                }
            }
            return selectCount;
        }

        public override void ImportToDevice() { }

        public override void MoveToIOSDevice(bool isAll) { }

        public override void PreViewData() { }

        /// <summary>
        /// The IsRefreshData guard stops overlapping loads and is set before the thread starts;
        /// InitAppData clears it in its finally block. The thread records the refresh and then
        /// starts the AppThread load.
        /// </summary>
        public void Refresh()
        {
            if (IsRefreshData)
            {
                return;
            }
            IsRefreshData = true;
            new Thread(() =>
            {
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.MainClick, "Apps Fresh", 1);
                InitAppData();
            })
            {
                Name = "AndroidMusicRefreshThread"
            }.Start();
        }

        /// <summary>
        /// Wakes the icon worker when new requests are pushed or when it is told to stop. Being
        /// auto-reset, each Set releases one wait.
        /// </summary>
        private AutoResetEvent mEvent = new AutoResetEvent(false);
        /// <summary>
        /// Pending icon requests. A stack serves the most recently requested items first.
        /// </summary>
        private Stack<AndroidAppDataModel> _stackUrl = new Stack<AndroidAppDataModel>();
        /// <summary>
        /// Held by the icon worker around each pop and its wait on mEvent.
        /// </summary>
        private static readonly object isLoopLock = new object();

        /// <summary>
        /// Read by the icon worker on each loop pass and written without a lock.
        /// </summary>
        public bool IsLoop
        {
            get
            {
                return _isLoop;
            }

            set
            {
                _isLoop = value;
            }
        }



        /// <summary>
        /// Returns false when the text equals the previous search, meaning no change. Names and
        /// searchContent are both normalized (lowercased, spaces removed). Example: "Google Maps"
        /// becomes "googlemaps", which matches "lemap" and "Maps".
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            if (searchContent == lastSearchData)
            {
                return false;
            }
            // The text is stored before filtering, so an identical later call returns false even
            // though the list has not been rebuilt.
            lastSearchData = searchContent;

            if (String.IsNullOrEmpty(searchContent))
            {
                // An empty search restores a new collection holding every cached app, not a
                // filtered one.
                APPList = new ObservableCollection<AndroidAppDataModel>(cacheList);
            }
            else
            {
                searchContent = searchContent.ToLower().Replace(" ", "");
                // FindAll returns an empty list rather than null when nothing matches, so a search
                // with no hits ends with an empty APPList and the no-data view shown.
                List<AndroidAppDataModel> searchCollection = cacheList.FindAll(p => { return p.AppName.ToLower().Replace(" ", "").Contains(searchContent); });
                APPList.Clear();
                if (searchCollection != null)
                {
                    APPList = new ObservableCollection<AndroidAppDataModel>(searchCollection);
                }
            }
            if (APPList.Count > 0)
            {
                IsHasData = Visibility.Collapsed;
            }
            else
            {
                IsHasData = Visibility.Visible;
            }
            return true;
        }

        /// <summary>
        /// The argument is ignored; installing always goes through the AddData import flow.
        /// </summary>
        public void InstallApp<T>(T appObject)
        {
            AddData();
        }

        /// <summary>
        /// Closing the window during the install loop sets IsSkip, which the loop checks before
        /// each APK. Closing it at any other time has no effect.
        /// </summary>
        private void InstallWindow_Closed(object sender, EventArgs e)
        {
            if (isInstalling)
            {
                IsSkip = true;
            }
        }

        /// <summary>
        /// Installs each path in ARAppInstalled one by one on a new thread, showing the current APK
        /// name before each call. After the loop, or a skip, it unhooks the handlers, clears IsSkip
        /// and isInstalling, and shows the final subtitle without the success count.
        /// </summary>
        private void installWindow_LoadSucessEvent()
        {
            new Thread(() =>
            {
                isInstalling = true;
                _httpApp.SingleTransferSuccessEvent += communicate_SingleTransferSuccessEvent;
                _httpApp.SingleDeleteADTrackEvent += _adAduio_SingleDeleteADTrackEvent;

                foreach (string apkPath in ARAppInstalled)
                {
                    String apkName = Path.GetFileName(apkPath);
                    if (IsSkip)
                    {
                        break;
                    }
                    String message = String.Format(LanguageResManager.GetResourceValue("MSG_COM_InstallApp_Tips"), apkName);
                    SetInstallTip(message);
                    _httpApp.InstallApk(apkPath);
                }

                _httpApp.SingleTransferSuccessEvent -= communicate_SingleTransferSuccessEvent;
                _httpApp.SingleDeleteADTrackEvent -= _adAduio_SingleDeleteADTrackEvent;
                IsSkip = false;
                isInstalling = false;
                String messageInstalled = LanguageResManager.GetResourceValue("MSG_COM_Install_APP_SubTitle");
                SetInstallTip1(messageInstalled, true);
            })
            {
                Name = "install_App_thread"
            }.Start();
        }

        /// <summary>
        /// Queues a UI update with BeginInvoke, so it returns before the text changes. With
        /// isSucess true it also picks a message by successCount: 0 or 1 uses
        /// MSG_COM_Install_Complete_Description, 2 or more uses
        /// MSG_COM_Install_Complete_Description1.
        /// </summary>
        private void SetInstallTip(string message, bool isSucess = false)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (installWindow != null)
                {
                    installWindow.deleteTip.HorizontalAlignment = HorizontalAlignment.Center;
                    installWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        installWindow.progressBorder.Visibility = Visibility.Hidden;
                        installWindow.sucessMsg.Visibility = Visibility.Visible;
                        String msg = "";
                        if (successCount <= 1)
                        {
                            msg = LanguageResManager.GetResourceValue("MSG_COM_Install_Complete_Description");
                            msg = String.Format(msg, successCount);
                        }
                        else
                        {
                            msg = LanguageResManager.GetResourceValue("MSG_COM_Install_Complete_Description1");
                            msg = String.Format(msg, successCount);
                        }
                        installWindow.sucessMsg.Text = msg;
                    }
                }
            }));
        }

        /// <summary>
        /// Like SetInstallTip, but on success it only hides the progress area and leaves the
        /// success message unchanged.
        /// </summary>
        private void SetInstallTip1(string message, bool isSucess = false)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (installWindow != null)
                {
                    installWindow.deleteTip.HorizontalAlignment = HorizontalAlignment.Center;
                    installWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        installWindow.progressBorder.Visibility = Visibility.Hidden;
                    }
                }
            }));
        }

        /// <summary>
        /// Blocks the calling thread on autoResetEvent until the permission callback sets it. The
        /// callback sets it whatever the result.
        /// </summary>
        public void InstallSelectedApplication(List<string> prepareApps)
        {
            ProgramCaches cachesObj = ProgramCaches.getInstence();
            ARDeviceInfo iosDevice = null;
            if (cachesObj.MainWindowVM.MenuTabControlVM != null)
            {
                iosDevice = cachesObj.MainWindowVM.MenuTabControlVM.GetAndroidDeviceObject(menuItemModel.SerialNo);
            }
            AutoResetEvent autoResetEvent = new AutoResetEvent(false);
            bool isContine = false;
            // isContine is captured by the callback and read only after WaitOne returns, so the
            // install decision always sees the permission result.
            ProgramCaches.getInstence().MoveToiOSVM.CheckDevicePermission(iosDevice, ((devicInfo, result) =>
            {
                if (result)
                {
                    isContine = true;
                }
                autoResetEvent.Set();
            }));
            autoResetEvent.WaitOne();
            // Installs only when the permission check returned true; otherwise the method ends
            // without a message.
            if (isContine)
            {
                StartInstallSelectedApplication(prepareApps);
            }

        }

        /// <summary>
        /// Imports the given APK paths through one blocking _httpApp.Import call with the ad_
        /// handlers attached, which add to successCount and forward progress. Afterwards every
        /// _installList path flagged true is deleted as a temporary copy.
        /// </summary>
        public void StartInstallSelectedApplication(List<string> prepareApps)
        {
            _installList.Clear();
            List<string> successInstall = new List<string>();
            _httpApp.SingleTransferSuccessEvent += ad_SingleTransferSuccessEvent;
            _httpApp.SingleTransferItemEvent += ad_SingleTransferItemEvent;
            _httpApp.TransferProgressEvent += ad_TransferProgressEvent;
            _httpApp.Import(prepareApps);
            _httpApp.SingleTransferSuccessEvent -= ad_SingleTransferSuccessEvent;
            _httpApp.SingleTransferItemEvent -= ad_SingleTransferItemEvent;
            _httpApp.TransferProgressEvent -= ad_TransferProgressEvent;
            foreach (KeyValuePair<string, bool> pair in _installList)
            {
                if (pair.Value)
                {
                    Tools.TryDeleteFile(pair.Key);
                }
            }

        }

        /// <summary>
        /// Removes from the caller's own list, in place, every path ending in "anydroid.apk". For
        /// example, ["a.apk", "x\\anydroid.apk"] becomes ["a.apk"]. FindAll never returns null, so
        /// the null check never skips the loop.
        /// </summary>
        private void CheckClearLocalApp(List<string> prepareApps)
        {
            if (prepareApps != null)
            {
                List<string> alreadyRemoved = prepareApps.FindAll(p => p.EndsWith("anydroid.apk"));
                if (alreadyRemoved != null)
                {
                    foreach (string s in alreadyRemoved)
                    {
                        prepareApps.Remove(s);
                    }
                }
            }
        }

        /// <summary>
        /// The argument is ignored. After a positive device-status check it uninstalls the current
        /// selection by passing null to StartUnInstallApp.
        /// </summary>
        public void UnInstallApp<T>(T appObject)
        {
            MoveToiOSViewModel moveToIosVM = ProgramCaches.getInstence().MoveToiOSVM;
            if (moveToIosVM != null)
            {
                moveToIosVM.CheckDeviceStatus(menuItemModel.IPAddressPort, ((sender, isRet) =>
                {
                    if (isRet)
                    {
                        StartUnInstallApp<object>(null);
                    }
                }));
            }
        }

        /// <summary>
        /// Accepts null, meaning the apps selected in APPList, a single AndroidAppDataModel, or a
        /// List of them, which is used as given. After a confirmation it resets successCount,
        /// creates the progress window and starts the uninstall thread. With nothing to uninstall
        /// it shows either a no-data message naming the category or a selection tip.
        /// </summary>
        public void StartUnInstallApp<T>(T appObject)
        {
            if (appObject == null)
            {
                ARAppDeleted = null;
                if (APPList != null && APPList.Count > 0)
                {
                    ARAppDeleted = APPList.Where(p => p.IsSelected).ToList();
                }
            }
            else if (appObject is AndroidAppDataModel)
            {
                ARAppDeleted = new List<AndroidAppDataModel>();
                ARAppDeleted.Add(appObject as AndroidAppDataModel);
            }
            else if (appObject is List<AndroidAppDataModel>)
            {
                ARAppDeleted = appObject as List<AndroidAppDataModel>;
            }
            if (ARAppDeleted != null && _httpApp != null && ARAppDeleted.Count > 0)
            {
                string deleteMsg = "";
                // One app uses the singular confirmation text MSG_COM_UnInstalAPP1; two or more
                // use MSG_COM_UnInstalAPP2.
                if (ARAppDeleted.Count == 1)
                {
                    deleteMsg = LanguageResManager.GetResourceValue("MSG_COM_UnInstalAPP1");
                }
                else
                {
                    deleteMsg = LanguageResManager.GetResourceValue("MSG_COM_UnInstalAPP2");
                }
                if (ToolsHelperView.OpenConfirmWindow(deleteMsg, ButtonType.YesNO))
                {
                    successCount = 0;
                    ProgramCaches.getInstence();
                    unInstallWindow = new DeleteProgressWindow();
                    String deleteTips = LanguageResManager.GetResourceValue("MSG_COM_Uninstalling");
                    SetDeleteTip(deleteTips);
                    deleteWindow_LoadSucessEvent();
                }
            }
            else
            {
                // IsHasData visible means the list is empty, so the message names the category
                // instead of asking for a selection.
                if (IsHasData == Visibility.Visible)
                {
                    ToolsHelperView.OpenConfirmWindow(
                        string.Format(
                            LanguageResManager.GetResourceValue("MSG_COM_Uninstal_Complete"),
                            ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok);
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(
                        LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok);
                }

            }
        }

        /// <summary>
        /// Uninstalls on a new thread by package name with one blocking Delete call. Each package
        /// the device reports as removed triggers RemoveCollection, which updates the lists as they
        /// go. Afterwards it resets the search, refreshes the totals and count display, and updates
        /// the select-all box.
        /// </summary>
        private void deleteWindow_LoadSucessEvent()
        {
            new Thread(() =>
            {
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.MainClick, "Apps Uninstall Start", ARAppDeleted.Count());
                _httpApp.SingleTransferSuccessEvent += communicate_SingleTransferSuccessEvent;
                _httpApp.SingleDeleteADTrackEvent += _adAduio_SingleDeleteADTrackEvent;
                List<string> packName = new List<string>();
                foreach (AndroidAppDataModel modelArray in ARAppDeleted)
                {
                    // Only package names are sent; the device is addressed by package, not by the
                    // APK path.
                    packName.Add(modelArray.PackName);
                }
                _httpApp.Delete(packName);
                _httpApp.SingleTransferSuccessEvent -= communicate_SingleTransferSuccessEvent;
                _httpApp.SingleDeleteADTrackEvent -= _adAduio_SingleDeleteADTrackEvent;
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.MainClick, "Apps Uninstall Start Finished", successCount);

                if (successCount > 0)
                {
                    // The confirmation dialog appears only if at least one removal succeeded.
                    new AppConfirmViewModel(1).Show();
                }
                ARAppDeleted = null;
                ClearSearch(true);
                StatisticalData();
                // Uses CountNumber as it stands after ClearSearch and StatisticalData; this method
                // does not assign it.
                if (menuItemModel.CountNumber > 0)
                {
                    menuItemModel.CountVisibiliy = Visibility.Visible;
                    IsHasData = Visibility.Collapsed;
                }
                else
                {
                    menuItemModel.itemMennCountTitleKey = "DM_Connect_Nodata";
                    IsHasData = Visibility.Visible;
                }
                CheckSelectCheckBoxState();
            })
            {
                Name = "delete_App_thread"
            }.Start();
        }

        /// <summary>
        /// Same queued pattern as SetInstallTip, for the uninstall window: 0 or 1 removals use
        /// MSG_COM_Delete_Complete_Description, 2 or more use the _ComPlex variant.
        /// </summary>
        private void SetDeleteTip(string message, bool isSucess = false)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (unInstallWindow != null)
                {
                    unInstallWindow.deleteTip.HorizontalAlignment = HorizontalAlignment.Center;
                    unInstallWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        unInstallWindow.progressBorder.Visibility = Visibility.Hidden;
                        unInstallWindow.sucessMsg.Visibility = Visibility.Visible;
                        if (successCount <= 1)
                        {
                            unInstallWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), successCount);
                        }
                        else
                        {
                            unInstallWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description_ComPlex"), successCount);
                        }

                    }
                }
            }));
        }

        /// <summary>
        /// Same rule as communicateContact_SingleTransferSuccessEvent: adds count only when the
        /// callback reports success.
        /// </summary>
        private void communicate_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
            {
                successCount += count;
            }
        }

        /// <summary>
        /// Called once for each package id the device reports as deleted.
        /// </summary>
        private void _adAduio_SingleDeleteADTrackEvent(string id)
        {
            RemoveCollection(id);
        }

        /// <summary>
        /// Removes a package from data, APPList and cacheList in one synchronous UI-thread call, so
        /// the bound list and the search cache change together. APPList and cacheList stop at their
        /// first match. All removal depends on data holding at least one entry.
        /// </summary>
        private void RemoveCollection(string packName)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (data != null && data.Count >= 1)
                    {
                        for (int i = 0; i < data.Count(); i++)
                        {
                            if (data[i].pname == packName)
                                data.RemoveAt(i);
                        }
                        for (int i = 0; i < APPList.Count; i++)
                        {
                            if (APPList[i].PackName == packName)
                            {
                                APPList.RemoveAt(i);
                                break;
                            }
                        }
                        for (int i = 0; i < cacheList.Count; i++)
                        {
                            if (cacheList[i].PackName == packName)
                            {
                                cacheList.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Reads the APK's package data, first from the given path. If that fails it copies the
        /// file to APKData under the app-data folder and reads from the copy. It installs only when
        /// a package name was found, and counts success only when InstallApk returns "0000"; the
        /// copy is then deleted.
        /// </summary>
        private bool ExcuteInstall(string apkFullPath)
        {
            bool isSucess = false;
            Dictionary<string, object> MapData = AndroidAppHelper.GetInstallOrUnInstallApkData(apkFullPath);
            string apkPath = "";
            string packageName = "";
            string apkName = Path.GetFileName(apkFullPath);
            bool needDeleteSource = false;
            if (MapData != null)
            {
                apkPath = apkFullPath;
                if (MapData.ContainsKey("package"))
                {
                    Dictionary<string, string> packageData = MapData["package"] as Dictionary<string, string>;
                    packageName = packageData["name"];
                    var versionName = packageData["versionName"];
                }
            }
            else
            {
                apkPath = CommonTools.GetAPPDATAPath();
                apkPath = Path.Combine(apkPath, "APKData");
                if (!Directory.Exists(apkPath))
                {
                    Directory.CreateDirectory(apkPath);
                }
                // A fixed file name, so each call overwrites the previous temporary copy.
                string tempLinuxName = "install.apk";
                apkPath = Path.Combine(apkPath, tempLinuxName);
                int copySuccess = Tools.TryCopyFile(apkFullPath, apkPath);
                // Tools.TryCopyFile returning 0 is what this code treats as a successful copy; any
                // other value leaves packageName empty and skips the install.
                if (copySuccess == 0)
                {
                    needDeleteSource = true;
                    MapData = AndroidAppHelper.GetInstallOrUnInstallApkData(apkPath);
                    if (MapData != null)
                    {
                        if (MapData.ContainsKey("package"))
                        {
                            Dictionary<string, string> packageData = MapData["package"] as Dictionary<string, string>;
                            packageName = packageData["name"];
                            var versionName = packageData["versionName"];
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(packageName))
            {
                if (_httpApp.InstallApk(apkPath) == "0000")
                {
                    successCount++;
                    isSucess = true;
                    if (needDeleteSource)
                    {
                        Tools.TryDeleteFile(apkPath);
                    }
                }
            }
            return isSucess;
        }

        /// <summary>
        /// Resolves the APK the same way as ExcuteInstall but keeps the original file name for the
        /// copy. Instead of installing, it records the path in _installList, flagged true when it
        /// is a temporary copy to delete after import.
        /// </summary>
        private void AddInstallItem(string apkFullPath)
        {
            Dictionary<string, object> MapData = AndroidAppHelper.GetInstallOrUnInstallApkData(apkFullPath);
            string apkPath = "";
            string packageName = "";
            string apkName = Path.GetFileName(apkFullPath);
            bool needDeleteSource = false;
            if (MapData != null)
            {
                apkPath = apkFullPath;
                if (MapData.ContainsKey("package"))
                {
                    Dictionary<string, string> packageData = MapData["package"] as Dictionary<string, string>;
                    packageName = packageData["name"];
                    var versionName = packageData["versionName"];
                }
            }
            else
            {
                apkPath = CommonTools.GetAPPDATAPath();
                apkPath = Path.Combine(apkPath, "APKData");
                if (!Directory.Exists(apkPath))
                {
                    Directory.CreateDirectory(apkPath);
                }
                FileInfo fileInfo = new FileInfo(apkFullPath);
                String lastName = fileInfo.Name;
                apkPath = Path.Combine(apkPath, lastName);
                int copySuccess = Tools.TryCopyFile(apkFullPath, apkPath);
                if (copySuccess == 0)
                {
                    needDeleteSource = true;
                    MapData = AndroidAppHelper.GetInstallOrUnInstallApkData(apkPath);
                    if (MapData != null)
                    {
                        if (MapData.ContainsKey("package"))
                        {
                            Dictionary<string, string> packageData = MapData["package"] as Dictionary<string, string>;
                            packageName = packageData["name"];
                            var versionName = packageData["versionName"];
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(packageName))
            {
                // Dictionary.Add throws ArgumentException if the same resolved path is added twice
                // before _installList is cleared.
                _installList.Add(apkPath, needDeleteSource);
            }
        }

        /// <summary>
        /// Builds a dialog filter of the form "Files (*.apk;)|*.apk;". The result is never empty.
        /// </summary>
        public string GetAppFilter()
        {
            string files = "*.apk;";
            return String.Format("Files ({0})|{1}", files, files);
        }

        /// <summary>
        /// Totals come from APPList, the displayed list, so they change with the search. Example:
        /// three apps of sizes 10, 20 and 30 give count 3 and size 60.
        /// </summary>
        private void StatisticalData()
        {
            ItemName = menuItemModel.MenuItemName;
            int totalCount = 0;
            long totalSize = 0;
            if (APPList != null && APPList.Count > 0)
            {
                totalCount = APPList.Count;
                totalSize = APPList.Sum(t => t.Size);
            }
            StatisticalDatas(totalCount, totalSize);
        }

        /// <summary>
        /// Picks all cached apps or the selected displayed ones. When the software is not
        /// registered it keeps only the first FreeItems entries and sets IsExceedLimit. For
        /// example, with FreeItems 5 and 8 selected apps, the first 5 are returned. It also sets
        /// totalCount and totalSize for progress, and returns null when nothing is picked.
        /// </summary>
        private IEnumerable<AndroidAppDataModel> GetOperationItems(bool isAllItem)
        {
            List<AndroidAppDataModel> items = null;
            if (isAllItem)
            {
                if (!SoftwareInfo.IsRegister)
                {
                    ProgramValidTools validTools = ProgramValidTools.getInstance();
                    if (cacheList.Count > validTools.FreeItems)
                    {
                        validTools.IsExceedLimit = true;
                        items = cacheList.ToList().GetRange(0, validTools.FreeItems);
                    }
                    else
                    {
                        items = cacheList.ToList();
                    }
                }
                else
                {
                    items = cacheList.ToList();
                }
            }
            else
            {
                // Where plus ToList never yields null, so the null check always passes and an
                // empty selection reaches the null return at the end.
                List<AndroidAppDataModel> selectedItems = APPList.Where(m => m.IsSelected).ToList();
                if (selectedItems != null)
                {
                    if (!SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools validTools = ProgramValidTools.getInstance();
                        if (selectedItems.Count() > validTools.FreeItems)
                        {
                            validTools.IsExceedLimit = true;
                            items = selectedItems.GetRange(0, validTools.FreeItems);
                        }
                        else
                        {
                            items = selectedItems;
                        }
                    }
                    else
                    {
                        items = selectedItems;
                    }
                }
            }
            if (items != null && items.Count() > 0)
            {
                totalCount = items.Count();
                totalSize = items.Sum(t => t.Size);
                LogMessager.WriteInfo(" App Total Size:" + totalSize + " Total Count:" + totalCount);
                return items;
            }
            return null;
        }

        /// <summary>
        /// Takes a snapshot of APPList so later list changes do not affect the loop. A background
        /// thread then fetches each app's thumbnail over the connection and decodes it on the UI
        /// thread. A thumbnail of four bytes or fewer is treated as missing, and the row keeps its
        /// current icon.
        /// </summary>
        private void GetAPPImage()
        {
            List<AndroidAppDataModel> CopyList = null;
            if (APPList != null && APPList.Count > 0)
            {
                CopyList = APPList.ToList();
            }
            if (_httpApp != null)
            {
                BitmapSource defaultImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DefaultAppImage")));
                new Thread(() =>
                {
                    if (CopyList != null && CopyList.Count > 0)
                    {
                        for (int i = 0; i < CopyList.Count; i++)
                        {
                            byte[] imageByte = _httpApp.GetThumbnailData(CopyList[i].Apptrack);
                            if (imageByte != null && imageByte.Count() > 4)
                            {
                                if (Application.Current != null)
                                {
                                    // Invoke blocks until the lambda finishes, so the captured
                                    // loop variable i still refers to the same item when the icon
                                    // is assigned.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        BitmapSource thumnailApp = ImageHelper.GetAPPThumbnailData(imageByte);
                                        if (thumnailApp != null)
                                        {
                                            CopyList[i].AppBytes = imageByte;
                                            CopyList[i].AppIcon = thumnailApp;
                                            CopyList[i].IsDefaultAPPImage = false;
                                        }
                                    });
                                }
                                // The fallback is applied only inside the branch that received
                                // bytes, when decoding left AppIcon null.
                                if (CopyList[i].AppIcon == null)
                                {
                                    CopyList[i].AppIcon = defaultImage;
                                    CopyList[i].IsDefaultAPPImage = true;
                                }
                            }
                        }
                    }
                })
                {
                    // A background thread does not keep the process alive at exit. The
                    // GetAppIconThread worker keeps the default foreground setting.
                    Name = "GetAPPImageThread",
                    IsBackground = true,
                }.Start();
            }
        }

        /// <summary>
        /// Queues icon requests for items the view is showing. When more than ten are pending, only
        /// the ten nearest the top are kept, in their order. For example, with fifteen pending, the
        /// oldest five are dropped. The new items are pushed in reverse so that panelAppVM[0] ends
        /// on top and loads first.
        /// </summary>
        public void LoadAppIcon(List<AndroidAppDataModel> panelAppVM)
        {
            if (panelAppVM != null && panelAppVM.Count > 0)
            {
                lock (thumbnailUrlLock)
                {
                    if (_stackUrl.Count > 10)
                    {
                        Stack<AndroidAppDataModel> _newStackUrl = new Stack<AndroidAppDataModel>();
                        for (int i = 0; i < 10; i++)
                        {
                            _newStackUrl.Push(_stackUrl.Pop());
                        }
                        // The Stack constructor pushes in enumeration order, which undoes the
                        // reversal from popping, so the kept ten keep their original order.
                        _stackUrl = new Stack<AndroidAppDataModel>(_newStackUrl);
                    }
                    for (int i = panelAppVM.Count - 1; i > -1; i--)
                    {
                        _stackUrl.Push(panelAppVM[i]);
                    }
                }
                // Starts the worker if none exists; otherwise Set wakes it in case it is waiting
                // on an empty stack.
                if (_loadThumnailThread == null)
                {
                    IsLoop = true;
                    GetAppIconFromAPK();
                }
                else
                {
                    mEvent.Set();
                }
            }
        }

        /// <summary>
        /// The single icon worker. Each pass pops one request under both locks and waits on mEvent
        /// while the stack is empty. It fetches and decodes a thumbnail only for items without
        /// AppBytes, so items already loaded are skipped. It exits when IsLoop is false at the top
        /// of a pass.
        /// </summary>
        private void GetAppIconFromAPK()
        {
            if (_loadThumnailThread == null)
            {
                _loadThumnailThread = new Thread(() =>
                {
                    while (IsLoop)
                    {
                        AndroidAppDataModel panelAppVM = null;
                        lock (isLoopLock)
                        {
                            lock (thumbnailUrlLock)
                            {
                                if (_stackUrl.Count > 0)
                                {
                                    panelAppVM = _stackUrl.Pop();
                                }
                            }
                            if (panelAppVM == null)
                            {
                                mEvent.WaitOne();
                            }
                        }
                        if (panelAppVM != null)
                        {
                            if (panelAppVM.AppBytes == null)
                            {
                                byte[] imageByte = _httpApp.GetThumbnailData(panelAppVM.Apptrack);
                                if (imageByte != null && imageByte.Count() > 4)
                                {
                                    if (Application.Current != null)
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            BitmapSource thumnailApp = ImageHelper.GetAPPThumbnailData(imageByte);
                                            if (thumnailApp != null)
                                            {
                                                panelAppVM.AppBytes = imageByte;
                                                panelAppVM.AppIcon = thumnailApp;
                                                panelAppVM.IsDefaultAPPImage = false;
                                            }
                                        });
                                    }
                                    if (panelAppVM.AppIcon == null)
                                    {
                                        panelAppVM.AppIcon = this.defaultAppImage;
                                        panelAppVM.IsDefaultAPPImage = true;
                                    }
                                }
                            }
                        }
                    }
                });
                _loadThumnailThread.Name = "GetAppIconThread";
                _loadThumnailThread.Start();
            }
        }

        /// <summary>
        /// Clears IsLoop, then Set wakes a waiting worker so it sees the flag and leaves its loop.
        /// Pending requests are dropped and the reference is cleared without waiting for the
        /// thread, so the old worker may finish its current item while a later LoadAppIcon starts a
        /// new one.
        /// </summary>
        public void StopLoadImageThread()
        {
            IsLoop = false;
            mEvent.Set();
            lock (thumbnailUrlLock)
            {
                if (_stackUrl != null && _stackUrl.Count > 0)
                {
                    _stackUrl.Clear();
                }
            }
            _loadThumnailThread = null;
        }

        /// <summary>
        /// Returns the three-state value for the select-all box: false for none, null for some,
        /// true for all. Example: 2 of 5 selected gives null. With an empty list, IsAllChecked is
        /// returned unchanged.
        /// </summary>
        public bool? CheckSelectAllState()
        {
            if (APPList != null && APPList.Count > 0)
            {
                int selectCount = 0;
                foreach (AndroidAppDataModel media in APPList)
                {
                    if (media.IsSelected)
                    {
                        selectCount++;
                    }
                }
                if (selectCount == 0)
                {
                    IsAllChecked = false;
                }
                else if (selectCount < APPList.Count)
                {
                    IsAllChecked = null;
                }
                else
                {
                    IsAllChecked = true;
                }
            }
            return IsAllChecked;
        }

        /// <summary>
        /// Imports APK files into the device with one blocking Import call, after resetting
        /// _installList and successCount. It then resets the transfer state, disposes the
        /// connection and deletes the paths flagged as temporary copies. The confirmation dialog
        /// appears only if at least one import succeeded.
        /// </summary>
        public void AndroidDataToAndroidDevice(List<string> toDeviceApps)
        {
            this._installList.Clear();
            successCount = 0;
            if (toDeviceApps != null && toDeviceApps.Count > 0)
            {
                List<string> successInstall = new List<string>();
                _httpApp.SingleTransferSuccessEvent += ad_SingleTransferSuccessEvent;
                _httpApp.SingleTransferItemEvent += ad_SingleTransferItemEvent;
                _httpApp.TransferProgressEvent += ad_TransferProgressEvent;
                _httpApp.Import(toDeviceApps);
                _httpApp.SingleTransferSuccessEvent -= ad_SingleTransferSuccessEvent;
                _httpApp.SingleTransferItemEvent -= ad_SingleTransferItemEvent;
                _httpApp.TransferProgressEvent -= ad_TransferProgressEvent;
                RecoveryInitStatus();
                _httpApp.DisposeAndroidCommunicate();

                foreach (KeyValuePair<string, bool> pair in _installList)
                {
                    if (pair.Value)
                    {
                        Tools.TryDeleteFile(pair.Key);
                    }
                }
                if (successCount > 0)
                {
                    new AppConfirmViewModel(2).Show();
                }
            }
        }

        private void ad_TransferProgressEvent(double progress)
        {
            OnTransferProgressEvent(progress);
        }

        private void ad_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }


        /// <summary>
        /// Counts one per successful callback, whatever count holds, and passes both values to
        /// OnImportResultEvent.
        /// </summary>
        private void ad_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
            {
                successCount++;
            }
            OnImportResultEvent(isSucess, count);
        }

        /// <summary>
        /// Changes only the apps in APPList, so apps hidden by a search keep their selection.
        /// </summary>
        public void SetChildCheckBoxState(bool isChecked)
        {
            if (APPList != null)
            {
                foreach (AndroidAppDataModel media in APPList)
                {
                    media.IsSelected = isChecked;
                }
            }
        }

        /// <summary>
        /// Empties or creates ExportPath/Temp/&lt;category&gt;, exports the chosen apps into it and
        /// returns every file found there afterwards as the APKs to send to a device. exportCount
        /// is set to the number of apps requested, not the number exported. With an empty
        /// ExportPath nothing is exported and an empty list is returned, though exportCount is
        /// still set.
        /// </summary>
        public List<String> GetToDeviceApp(bool isAllExport, ref int exportCount)
        {
            List<string> toDeviceApps = new List<string>();
            string exportPath = RecoverySingle.CreateInstence().ExportPath;
            string tempPath = "";
            if (!String.IsNullOrEmpty(exportPath))
            {
                tempPath = Path.Combine(exportPath, "Temp");
                tempPath = Path.Combine(tempPath, menuItemModel.ItemCategory.ToString());
                if (Directory.Exists(tempPath))
                {
                    ToolsHelperView.DeleteFolderFiles(tempPath);
                }
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
            }
            successCount = 0;
            IEnumerable<AndroidAppDataModel> exportItems = GetOperationItems(isAllExport);
            if (exportItems == null || exportItems.Count() == 0)
            {
                LogMessager.WriteInfo("ExportItems App is empty.");
                OnTransferProgressEvent(100.0);
                return toDeviceApps;
            }

            List<HttpAppModel> HttpAppModelLists = new List<HttpAppModel>();
            foreach (AndroidAppDataModel AndroidAppDataModel in exportItems)
            {
                HttpAppModelLists.Add(AndroidAppDataModel.Apptrack);
            }
            exportCount = HttpAppModelLists.Count;
            if (!String.IsNullOrEmpty(tempPath) && Directory.Exists(tempPath))
            {
                if (_httpApp != null)
                {
                    _httpApp.SingleTransferItemEvent += adAudio_SingleTransferItemEvent;
                    _httpApp.TransferProgressEvent += adAudio_TransferProgressEvent;
                    _httpApp.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;
                    string exportResult = _httpApp.Export(tempPath, HttpAppModelLists);

                    // Only the results "0039" and "0002" get their own log lines; any other result
                    // is not logged here.
                    if (exportResult == "0039")
                    {
                        LogMessager.WriteInfo("Disk space not enough");
                    }
                    else if(exportResult == "0002")
                    {
                        LogMessager.WriteInfo("Device serianumber is null.");
                    }
                    _httpApp.SingleTransferItemEvent -= adAudio_SingleTransferItemEvent;
                    _httpApp.TransferProgressEvent -= adAudio_TransferProgressEvent;
                    _httpApp.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                    RecoveryInitStatus();
                    _httpApp.DisposeAndroidCommunicate();
                }
                // The folder was emptied before the export, so the files listed here come from
                // this export.
                string[] tepFiles = Directory.GetFiles(tempPath);
                if (tepFiles != null && tepFiles.Length > 0)
                {
                    foreach (string file in tepFiles)
                    {
                        toDeviceApps.Add(file);
                    }
                }
            }
            LogMessager.WriteInfo(String.Format("Get {0} data to device,data count:{1}", menuItemModel.MenuItemName, toDeviceApps.Count));
            return toDeviceApps;
        }

        /// <summary>
        /// Resumes first so a paused transfer can run far enough to see the skip, then sets IsSkip
        /// and forwards the skip to the connection.
        /// </summary>
        public override void SkipCommand()
        {
            ReStartCommand();
            IsSkip = true;
            if (_httpApp != null)
            {
                _httpApp.SkipCommand();
            }
        }

        public override void PauseCommand()
        {
            IsSuspend = true;
            if (_httpApp != null)
            {
                _httpApp.PauseCommand();
            }
        }

        /// <summary>
        /// Clears the suspended state and releases anything waiting on autoReset before telling the
        /// connection to continue.
        /// </summary>
        public override void ReStartCommand()
        {
            IsSuspend = false;
            if (autoReset != null)
            {
                autoReset.Set();
            }
            if (_httpApp != null)
            {
                _httpApp.StartCommand();
            }
        }

        /// <summary>
        /// Records every displayed app as skipped, whether or not it is selected.
        /// </summary>
        public override void WriteSkipItem()
        {
            if (APPList != null && APPList.Count > 0)
            {
                foreach (AndroidAppDataModel app in APPList)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                }
            }
        }
    }
}
