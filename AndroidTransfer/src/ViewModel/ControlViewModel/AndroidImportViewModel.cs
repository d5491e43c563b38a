/*
 * Runs one import to an Android device and reports it on the transfer screen. A constructor stores
 * the inputs: file paths, a photo album map, prepared per-category data, a communicator or an app
 * view model. StartProgress then locks parts of the main window. AnalyseImportFiles counts the
 * items and sends one-click all-media runs to TransferAllData and every other run to
 * TransferMedia. Both paths attach this class's handlers to the communicator events, import,
 * detach them, dispose the communicator and end in TransferComplete, which builds the result links
 * and raises the completion events. Item progress is placed on a 360-wide bar through
 * exportItemCount and currentExportCount, while TotalCount and SuccessCount hold the counts.
 */
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Communicate.Contact;
using AdHttpCommLibrary.Communicate.SMS;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.Utilities.TransferReStart;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl.AllToiTunesPC;
using AndroidTransfer.View.ViewControl.MergeClone;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using CommonModelLibrary.Model;
using SyncLibrary.Converter.ConvertTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ToolsHelper;
using ToolsHelper.GoogleTracing;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.ControlViewModel
{
    /// <summary>
    /// Each constructor ends in InitImportVal, which resets the counts and releases the shared
    /// ResultDataManager data, so creating an instance clears the results of whatever ran before
    /// it.
    /// </summary>
    public class AndroidImportViewModel : ImportViewModelBase
    {
        public delegate void CloseExportViewHandler();

        /// <summary>
        /// Raised by TransferComplete with the final SuccessCount and TotalCount.
        /// </summary>
        public delegate void ImportCompletedHandler(int successCount, int totalCount);

        public delegate void ImportDownLoadCompletedHandler();

        public delegate void ImportDownLoadErrorHandler();

        public delegate void ImportDownLoadMessageHandler(string message);

        /// <summary>
        /// progressValue is the overall percentage from 0 to 100 computed in
        /// ArCommunicate_TransferProgressEvent; this class always passes true for
        /// isTransferToDevice.
        /// </summary>
        public delegate void ImportDownLoadProgressValueHandler(double progressValue, bool isTransferToDevice);

        private int _totalCount = 0;

        /// <summary>
        /// Upper bound for TransferProgress from item progress. AnalyseImportFiles sets it to the
        /// full bar width before any import starts; while it is still 0, every positive progress
        /// value is dropped.
        /// </summary>
        private double _mediaWidth = 0;

        /// <summary>
        /// Width of the progress bar; TransferProgress is set in this unit, so 360 is a full bar
        /// and 180 a half bar.
        /// </summary>
        private double _probarWidth = 360;

        private double _appWidth = 0;

        private double _cacheWidth = 0;

        private int _convertCount = 0;

        private int _appCount = 0;

        /// <summary>
        /// Raw paths from the constructor; AnalyseImportFiles passes them through
        /// CheckImportDeviceData into fileArray.
        /// </summary>
        private string[] _importFiles = null;

        /// <summary>
        /// Album map from the first constructor, kept only when it has entries; each album's path
        /// list is checked and appended to fileArray.
        /// </summary>
        private Dictionary<string, List<string>> _importPhotoAlbum = null;

        /// <summary>
        /// The list TransferMedia imports. AnalyseImportFiles replaces it with the checked
        /// _importFiles and then appends the checked album paths.
        /// </summary>
        private List<string> fileArray = new List<string>();

        /// <summary>
        /// Per-category data for the one-click path. A non-empty list lets AnalyseImportFiles
        /// proceed even when fileArray is empty.
        /// </summary>
        private List<ImportAndroidTempData> _prepareTracks = new List<ImportAndroidTempData>();

        private Dictionary<string, List<string>> _importDatas = null;

        /// <summary>
        /// Set when the instance is created, so the logged import time also covers the wait between
        /// construction and StartProgress.
        /// </summary>
        DateTime startDateTime = DateTime.Now;

        public AndroidTransferExportControl ExprotControl = null;

        public TransferingControl iTunesToAndroidControl = null;

        /// <summary>
        /// Target device for the two device constructors; TransferAllData looks up the cached
        /// detail view model and page by its serial number.
        /// </summary>
        private ARDeviceInfo currentDevice;

        private string _transferName = "";

        /// <summary>
        /// Set only by the communicator constructor; TransferMedia puts its name into the progress
        /// message and falls back to a generic text when it is null.
        /// </summary>
        private MenuItemModel currentMenu = null;

        /// <summary>
        /// Copied from exportProgressValue after each category in TransferAllData and set to 100
        /// when that method finishes.
        /// </summary>
        public double exportAverageProgress;

        /// <summary>
        /// Number of slices the bar is divided into: the prepared category count in TransferAllData
        /// and 1 in TransferMedia.
        /// </summary>
        private double exportItemCount;

        public double exportProgressValue;

        public AllExportingControl allExportControl = null;

        /// <summary>
        /// Index of the current slice. It is incremented after each category TransferAllData
        /// handles without skipping, so item progress lands in that category's part of the bar.
        /// </summary>
        private int currentExportCount;

        public event CloseExportViewHandler CloseExportViewEvent;

        public event ImportCompletedHandler ImportCompletedEvent;

        public event ImportDownLoadCompletedHandler ImportDownLoadCompletedEvent;

        public event ImportDownLoadProgressValueHandler ImportDownLoadProgressValueEvent;

        public event ImportDownLoadMessageHandler ImportDownLoadMessageEvent;

        public event ImportDownLoadErrorHandler ImportDownLoadErrorEvent;

        /// <summary>
        /// Receives TransferMsg when a one-click run starts and again as each category with a page
        /// view model begins.
        /// </summary>
        public event Action<string> TransferTitleEvent;

        /// <summary>
        /// Target folder from the communicator constructor for PhotoLibrary runs. When it is set,
        /// TransferMedia imports fileArray into it with ImportDocument instead of calling Import.
        /// </summary>
        private string photoNodes = "";

        private Visibility visibilityViewFile = Visibility.Collapsed;

        public Visibility VisibilityViewFile
        {
            get
            {
                return visibilityViewFile;
            }
            set
            {
                visibilityViewFile = value;
                OnPropertyChanged("VisibilityViewFile");
            }
        }

        private ICommand commandViewFile;

        public ICommand CommandViewFile
        {
            get
            {
                return commandViewFile;
            }
            set
            {
                commandViewFile = value;
                OnPropertyChanged("CommandViewFile");
            }
        }

        private ICommand commandTransferMore;

        /// <summary>
        /// Assigned in CreateExportViewFiles to return to the device view, the same action as the
        /// view-file links.
        /// </summary>
        public ICommand CommandTransferMore
        {
            get
            {
                return commandTransferMore;
            }
            set
            {
                commandTransferMore = value;
                OnPropertyChanged("CommandTransferMore");
            }
        }

        /// <summary>
        /// Extensions CheckConvertFile leaves for direct import; any other existing file goes to
        /// the converter. The match ignores case because the file's extension is lowered before the
        /// comparison.
        /// </summary>
        private string[] supportFile = new string[4] { ".mp4", ".3gp", ".avi", ".rmvb" };

        private ExportCompleteTitleViewModel _completeTitleControl;

        /// <summary>
        /// Created in InitImportVal; OnTransferCountEvent fills it with the success and total
        /// counts at the end of the run.
        /// </summary>
        public ExportCompleteTitleViewModel CompleteTitleControl
        {
            get
            {
                return _completeTitleControl;
            }
            set
            {
                _completeTitleControl = value;
                base.OnPropertyChanged("CompleteTitleControl");
            }
        }

        /// <summary>
        /// This constructor is for transfer mediaitems to android device
        /// </summary>
        /// <param name="ImportFiles"></param>
        /// <param name="menuType"></param>
        /// <param name="ImportDatas"></param>
        public AndroidImportViewModel(string[] ImportFiles, MenuItemCategory menuType, Dictionary<string, List<string>> ImportDatas = null)
        {
            _importFiles = ImportFiles;

            // An empty map is treated like null, so AnalyseImportFiles skips the album step.
            if (ImportDatas != null && ImportDatas.Count > 0)
            {
                _importPhotoAlbum = ImportDatas;
            }

            // menuItem is set before CheckImportTypes because that method's all-media branch reads
            // this field rather than its parameter.
            this.menuItem = menuType;

            // Starts in the in-progress layout: the info view is visible, the completion view
            // hidden and the bar at zero.
            TransferCompleteVisual = Visibility.Collapsed;
            TransferInfoVisual = Visibility.Visible;
            TransferProgress = 0;

            // Only this constructor writes a TransferType into the shared cache; the others leave
            // whatever value is already there.
            CheckImportTypes(menuType);
            InitImportVal();
        }

        /// <summary>
        /// This device constructor leaves menuItem as None; both device constructors take the title
        /// from the target device's name.
        /// </summary>
        public AndroidImportViewModel(string[] ImportFiles, ARDeviceInfo targetAndroidDevice)
        {
            _importFiles = ImportFiles;
            currentDevice = targetAndroidDevice;
            // None is not AllMedia, so AnalyseImportFiles sends this run to TransferMedia. That
            // method needs arCommunicate or an app view model to import anything, and this
            // constructor sets neither.
            this.menuItem = MenuItemCategory.None;
            // The device name is placed into one resource template, and the result into another,
            // to form the screen title.
            string attStr = string.Format(LanguageResManager.GetResourceValue("ToTransfer_Title_TODevice"), targetAndroidDevice.DeviceName);
            TransferingTitle = string.Format(LanguageResManager.GetResourceValue("ToPCiTunes_Transfer_Title"), attStr);
            InitImportVal();
        }

        public AndroidImportViewModel(List<ImportAndroidTempData> allImportData, ARDeviceInfo targetAndroidDevice)
        {
            // Each entry is one category. Its ImportDatas count is added to TotalCount during
            // analysis, and TransferAllData imports them all.
            _prepareTracks = allImportData;
            currentDevice = targetAndroidDevice;
            // AllMedia sends AnalyseImportFiles to TransferAllData, which picks a communicator for
            // each category from the device's cached pages.
            this.menuItem = MenuItemCategory.AllMedia;
            string attStr = string.Format(LanguageResManager.GetResourceValue("ToTransfer_Title_TODevice"), targetAndroidDevice.DeviceName);
            TransferingTitle = string.Format(LanguageResManager.GetResourceValue("ToPCiTunes_Transfer_Title"), attStr);
            InitImportVal();
        }

        /// <summary>
        /// This constructor is for transfer android data to android device
        /// </summary>
        /// <param name="ImportFiles"></param>
        /// <param name="menuType"></param>
        /// <param name="arBase"></param>
        public AndroidImportViewModel(string[] ImportFiles, MenuItemModel menuType, BaseHttpCommunicate arBase, string parentNodes = null)
        {
            _importFiles = ImportFiles;
            menuItem = menuType.ItemCategory;
            currentMenu = menuType;
            // parentNodes is kept only for PhotoLibrary. A non-empty value makes TransferMedia
            // import into that folder.
            if (menuItem == MenuItemCategory.PhotoLibrary)
            {
                photoNodes = parentNodes;
            }

            // TransferMedia disposes this communicator after importing, so it serves a single run.
            arCommunicate = arBase;
            InitImportVal();
        }

        /// <summary>
        /// This constructor is for transfer application and app data to android device
        /// </summary>
        /// <param name="ImportFiles"></param>
        /// <param name="menuType"></param>
        /// <param name="appManagerBase"></param>
        public AndroidImportViewModel(string[] ImportFiles, MenuItemCategory menuType, DetailManagerBase appManagerBase)
        {
            _importFiles = ImportFiles;
            menuItem = menuType;
            // With an ARAppViewModel here and no communicator, TransferMedia installs fileArray as
            // applications through it.
            currentDetailInfo = appManagerBase;
            InitImportVal();
        }

        /// <summary>
        /// Init transfer parameters
        /// </summary>
        private void InitImportVal()
        {
            //Init export control
            _completeTitleControl = new ExportCompleteTitleViewModel(this);

            //Init transfer parameters
            TotalCount = 0;
            CurrCount = 0;

            // ResultDataManager is a shared singleton. Releasing it here lets the SkipCount and
            // FailedCount checked in CreateExportViewFiles start from this run.
            ResultDataManager.getInstence().ReleaseResultData();
        }

        /// <summary>
        /// Check the menu item type
        /// </summary>
        /// <param name="menuType"></param>
        private void CheckImportTypes(MenuItemCategory menuType)
        {
            // Stores a transfer-type code in ProgramCaches: 2 for the audio group, 4 for the video
            // group and AllMedia, 3 for the photo group and 1 for everything else. For example,
            // RingTones gives 2 and Contacts gives 1.
            ProgramCaches programTemp = ProgramCaches.getInstence();
            if (menuType == MenuItemCategory.Music || menuType == MenuItemCategory.RingTones
                || menuType == MenuItemCategory.AudioBooks || menuType == MenuItemCategory.Playlists || menuType == MenuItemCategory.VoiceMemos)
            {//import audio
                programTemp.TransferType = 2;
            }
            else if (menuType == MenuItemCategory.Videos || menuType == MenuItemCategory.MusicVideos
                  || menuType == MenuItemCategory.Movies || menuType == MenuItemCategory.HomeVideo || menuType == MenuItemCategory.TVShows || menuType == MenuItemCategory.PhotoVideo || menuType == MenuItemCategory.PhotoTimeLapse || menuType == MenuItemCategory.SlowMovie)
            {//Video
                programTemp.TransferType = 4;
            }
            else if (menuType == MenuItemCategory.Photos || menuType == MenuItemCategory.PhotoLibrary ||
                    menuType == MenuItemCategory.PhotoBursts || menuType == MenuItemCategory.PhotoShare || menuType == MenuItemCategory.PhotoStream || menuType == MenuItemCategory.MyAlbums || menuType == MenuItemCategory.Panoramas || menuType == MenuItemCategory.CameraRoll)
            {//Photo
                programTemp.TransferType = 3;
            }
            else if (menuItem == MenuItemCategory.AllMedia)
            {
                programTemp.TransferType = 4;
            }
            else
            {
                //Other type
                programTemp.TransferType = 1;
            }
        }

        /// <summary>
        /// Start to import android data
        /// </summary>
        public void StartProgress()
        {
            WarnTips = LanguageResManager.GetResourceValue("TransferDevice_Message_Caution");
            // IsTransferComplete stays false until TransferComplete sets it. Skin, page buttons,
            // search and the language menu stay disabled until then; OnBackViewCommand shows
            // search again.
            ProgramCaches caches = ProgramCaches.getInstence();
            caches.IsTransferComplete = false;
            caches.MainWindowVM.IsSkinMenuEnabled = false;
            caches.MainWindowVM.IsPageBtnEnable = false;
            caches.MainWindowVM.SetSearchControlVisibility(false);
            caches.MainWindowVM.LanguageMenuEnabled = false;
            // Starts the wait animation with a full bar; the first progress update wider than one
            // pixel stops it.
            OnProgressWaitAnimation();
            //Check import files list
            AnalyseImportFiles();
        }

        /// <summary>
        /// Analyse import file
        /// </summary>
        private void AnalyseImportFiles()
        {
            LogMessager.WriteInfo("Analyse type:" + menuItem.ToString());

            TransferMsg = LanguageResManager.GetResourceValue("iCloud_id_14");
            ResultDataManager resultData = ResultDataManager.getInstence();
            DateTime startTime = DateTime.Now;

            ProgramValidTools validTool = ProgramValidTools.getInstance();
            // TotalCount grows by the number of paths given, while fileArray holds only what
            // CheckImportDeviceData returns. If the check returns 4 of 5 paths, TotalCount is 5
            // and fileArray holds 4.
            if (_importFiles != null && _importFiles.Count() > 0)
            {
                fileArray = validTool.CheckImportDeviceData(_importFiles).ToList();
                TotalCount += _importFiles.Count();
            }

            // Each album is checked on its own. An album adds to fileArray and TotalCount only
            // when its check returns at least one path, and TotalCount then grows by the album's
            // full list size.
            if (_importPhotoAlbum != null && _importPhotoAlbum.Count > 0)
            {
                foreach (var d in _importPhotoAlbum.ToList())
                {
                    string[] saveArray = validTool.CheckImportDeviceData(d.Value.ToArray());
                    if (saveArray != null && saveArray.Count() > 0)
                    {
                        fileArray.AddRange(saveArray.ToList());
                        TotalCount += d.Value.Count();
                    }
                }
            }

            // Prepared categories add only their ImportDatas count, including the categories
            // TransferAllData imports from TransferData.
            if (_prepareTracks.Count > 0)
            {
                foreach (ImportAndroidTempData items in _prepareTracks)
                {
                    TotalCount += items.ImportDatas.Count();
                }
            }

            // Every outcome below ends in TransferComplete: an import path, an immediate
            // completion when nothing is left to import, or a completion with the skipped message
            // when IsSkip is already set.
            TransferMsg = LanguageResManager.GetResourceValue("ImportSync_id_4");
            //Start to import
            if (!IsSkip)
            {
                LogMessager.WriteInfo("ImportTrackFile method.import count:" + TotalCount);
                if (fileArray != null)
                {
                    // The cap for bar updates is opened to the full width only here, so progress
                    // events can move the bar only after this point.
                    _mediaWidth = _probarWidth;
                    // Prepared categories alone are enough to start, which is how a run from the
                    // AllMedia constructor passes this check with no file paths.
                    if (fileArray.Count() > 0 || _prepareTracks.Count > 0)
                    {
                        //Import one click includes all mediaitems
                        if (menuItem == MenuItemCategory.AllMedia)
                        {
                            TransferAllData();
                        }
                        else
                        {
                            TransferMedia();
                        }
                    }
                    else
                    {//Show info,mediaitem has all imported.
                        // Nothing passed the checks, so the result title shows the current counts
                        // and the run completes without calling the device.
                        OnTransferCountEvent(SuccessCount, TotalCount);
                        TransferComplete();
                    }
                }
            }
            else
            {
                TransferMsg = LanguageResManager.GetResourceValue("ImportSync_id_5");
                TransferComplete();
            }
        }

        /// <summary>
        /// Imports every prepared category in turn through the device's cached page view models.
        /// Nothing is imported when there are no prepared categories or the detail view model or
        /// cached page is missing; the run then completes at once with the current counts.
        /// </summary>
        private void TransferAllData()
        {
            TransferMsg = LanguageResManager.GetResourceValue("ImportSync_id_6");
            if (TransferTitleEvent != null)
            {
                TransferTitleEvent(TransferMsg);
            }

            // exportItemCount is the category count, so each category owns an equal slice of the
            // bar; with 4 categories the third one covers 50% to 75%.
            if (_prepareTracks.Count > 0)
            {
                exportItemCount = _prepareTracks.Count();
                ARDetailBaseControlViewModel arDetailVM = null;
                // The detail view model and the cached page for the target serial number supply
                // the communicators; without either, nothing is imported.
                HomeMainViewModel caches = ProgramCaches.getInstence().MainWindowVM;
                if (caches != null)
                {
                    arDetailVM=caches.GetAndroidDetailManageViewModel(currentDevice.SerialNumber);
                }

                if (arDetailVM != null)
                {
                    CachePageModel pageChace = arDetailVM.FindCachePage(currentDevice.SerialNumber);
                    if (pageChace != null)
                    {
                        // Used for the Movies and Music categories; temporary files are removed
                        // through GetInstance(false) after the run.
                        iTunesConvertToAndroid converter = iTunesConvertToAndroid.GetInstance(true);

                        foreach (ImportAndroidTempData itemData in _prepareTracks)
                        {
                            // IsSkip is checked before each category. While it is set, the
                            // category is recorded as failed instead of imported.
                            if (IsSkip)
                            {
                                // When skipped, photo library, movie, music and book items are
                                // recorded by their file paths from ImportDatas. Other categories
                                // are recorded by the objects in TransferData, the same form each
                                // would have been imported in.
                                if(itemData.ItemCategory == MenuItemCategory.PhotoLibrary||itemData.ItemCategory == MenuItemCategory.Movies||itemData.ItemCategory == MenuItemCategory.Music||itemData.ItemCategory == MenuItemCategory.iBooks)
                                {
                                    if (itemData.ImportDatas != null)
                                    {
                                        foreach (string task in itemData.ImportDatas)
                                        {
                                            TransferRestartManager.GetInstance().AddFailedData(itemData.ItemCategory, task);
                                        }
                                    }
                                }else if (itemData.TransferData != null)
                                {
                                    foreach (var resultData in itemData.TransferData)
                                    {
                                        TransferRestartManager.GetInstance().AddFailedData(itemData.ItemCategory, resultData);
                                    }
                                }

                                // Each skipped category logs its own Stop action, and
                                // currentExportCount is not advanced for it.
                                TracingUserAction.getInstence().CreateActionToAnayticsLibraryOneClick(CategoryEnum.TransferWithOneClick, "Stop");
                            }
                            else
                            {
                                CheckSuspendThread();
                                //set default sms app,because new version android kitkat don't have smsreceiver ,so need to set sms app
                                if (itemData.ItemCategory == MenuItemCategory.Message)
                                {
                                    // isSetted keeps only the first result the check reports.
                                    // isContinue is read right after CheckIsDefaultAPK returns, so
                                    // a result that arrives later has no effect and the category
                                    // counts as not allowed.
                                    bool isSetted = false;
                                    bool isContinue = false;
                                    SetAndroidSMSDefaultAppManager setAndroidSMSDefaultAppManager = new SetAndroidSMSDefaultAppManager(currentDevice);
                                    setAndroidSMSDefaultAppManager.CheckISSetSMSDefaultAppCompleteEvent += (ma) =>
                                    {
                                        if (!isSetted)
                                        {
                                            isSetted = true;
                                            isContinue = ma.IsSetSMSApp;
                                        }
                                    };
                                    setAndroidSMSDefaultAppManager.CheckIsDefaultAPK();
                                    if (!isContinue)
                                    {
                                        // Every thread is recorded as failed with 10 as its type,
                                        // and continue skips both the import and the
                                        // currentExportCount increment, leaving this category's
                                        // bar slice unused.
                                        foreach (var resultData in itemData.TransferData)
                                        {
                                            TransferRestartManager.GetInstance().AddFailedData(10, resultData);
                                        }

                                        continue;
                                    }
                                }

                                TracingUserAction.getInstence().CreateActionToAnayticsLibraryOneClick(CategoryEnum.TransferWithOneClick, itemData.ItemCategory.ToString());
                                // The page view model is looked up by category name; iBooks data
                                // goes to the page registered as Document.
                                string type = itemData.ItemCategory.ToString();
                                if (itemData.ItemCategory == MenuItemCategory.iBooks)
                                {
                                    type = "Document";
                                }

                                // A null page skips the import, but currentExportCount is still
                                // advanced below.
                                DetailManagerBase bases = pageChace.GetPageViewModel(type);
                                if (bases != null)
                                {
                                    TransferMsg = string.Format(LanguageResManager.GetResourceValue("DownloadListPageImportProgressTips"), bases.menuItemModel.MenuItemName);
                                    if (TransferTitleEvent != null)
                                    {
                                        TransferTitleEvent(TransferMsg);
                                    }

                                    // Contact and call log lists are built in their branches
                                    // below; other categories use ImportDatas or TransferData
                                    // directly further down.
                                    List<HttpContactModel> contactModels = null;
                                    List<HttpCallLogModel> callLogModels = null;
                                    // Each branch takes its page's communicator and clears that
                                    // communicator's IsSkip flag before use.
                                    if (bases is ARVideoViewModel)
                                    {
                                        ARVideoViewModel videoViewModel = bases as ARVideoViewModel;
                                        this.arCommunicate = videoViewModel._httpVideo;
                                        this.arCommunicate.IsSkip = false;
                                    }
                                    else if (bases is ARMusicViewModel)
                                    {
                                        ARMusicViewModel musicViewModel = bases as ARMusicViewModel;
                                        this.arCommunicate = musicViewModel._httpAduio;
                                        this.arCommunicate.IsSkip = false;
                                    }
                                    else if (bases is ARPhotosViewModel)
                                    {
                                        ARPhotosViewModel photosViewModel = bases as ARPhotosViewModel;
                                        this.arCommunicate = photosViewModel._httpPhoto;
                                        this.arCommunicate.IsSkip = false;
                                    }
                                    else if (bases is ARiBookViewModel)
                                    {
                                        ARiBookViewModel iBookViewModel = bases as ARiBookViewModel;
                                        this.arCommunicate = iBookViewModel._httpiBook;
                                        this.arCommunicate.IsSkip = false;
                                    }
                                    else if (bases is ARCompressViewModel)
                                    {
                                        ARCompressViewModel compressViewModel = bases as ARCompressViewModel;
                                        this.arCommunicate = compressViewModel._httpDocument;
                                        this.arCommunicate.IsSkip = false;
                                    }
                                    else if (bases is ARApkViewModel)
                                    {
                                        ARApkViewModel apkViewModel = bases as ARApkViewModel;
                                        this.arCommunicate = apkViewModel._httpDocument;
                                        this.arCommunicate.IsSkip = false;
                                    }
                                    else if (bases is ARCallLogsViewModel)
                                    {
                                        ARCallLogsViewModel callLogViewModel = bases as ARCallLogsViewModel;
                                        this.arCommunicate = callLogViewModel._httpCallLog;
                                        this.arCommunicate.IsSkip = false;

                                        callLogModels = new List<HttpCallLogModel>();
                                        foreach (object resultData in itemData.TransferData)
                                        {
                                            callLogModels.Add(resultData as HttpCallLogModel);
                                        }
                                    }
                                    else if (bases is ARMessageViewModel)
                                    {
                                        ARMessageViewModel messageViewModel = bases as ARMessageViewModel;
                                        this.arCommunicate = messageViewModel._httpSMS;
                                        this.arCommunicate.IsSkip = false;
                                    }
                                    else if (bases is ARAppViewModel)
                                    {
                                        // Apps use no communicator. arCommunicate is set to null
                                        // so the shared import block is skipped, and the
                                        // installation runs through the app view model with this
                                        // class's handlers attached only for the call.
                                        ARAppViewModel apkViewModel = bases as ARAppViewModel;
                                        this.currentDetailInfo = apkViewModel;
                                        this.arCommunicate = null;
                                        apkViewModel.TransferFileInfoEvent += ArCommunicate_SingleTransferItemEvent;
                                        apkViewModel.TransferProgressEvent += ArCommunicate_TransferProgressEvent;
                                        apkViewModel.ImportResultEvent += importResult_SingleTransferSuccessEvent;
                                        apkViewModel.InstallSelectedApplication(itemData.ImportDatas);
                                        apkViewModel.TransferFileInfoEvent -= ArCommunicate_SingleTransferItemEvent;
                                        apkViewModel.TransferProgressEvent -= ArCommunicate_TransferProgressEvent;
                                        apkViewModel.ImportResultEvent -= importResult_SingleTransferSuccessEvent;
                                        apkViewModel._httpApp.DisposeAndroidCommunicate();
                                        // SuccessCount is the running total across categories, so
                                        // the confirm dialog also appears when only an earlier
                                        // category succeeded.
                                        if (SuccessCount > 0)
                                        {
                                            AppConfirmViewModel confirmViewModel = new AppConfirmViewModel(2);
                                            confirmViewModel.Show();
                                        }
                                    }
                                    else if (bases is ARContactViewModel)
                                    {
                                        ARContactViewModel contactViewModel = bases as ARContactViewModel;
                                        this.arCommunicate = contactViewModel._httpContact;
                                        this.arCommunicate.IsSkip = false;
                                        // iCloud contacts arrive as ready models in TransferData;
                                        // otherwise each ImportDatas path is a contact file parsed
                                        // by ConvertFileToContactModel.
                                        if (itemData.IsiCloudData)
                                        {
                                            contactModels = new List<HttpContactModel>();
                                            foreach (object resultData in itemData.TransferData)
                                            {
                                                contactModels.Add(resultData as HttpContactModel);
                                            }
                                        }
                                        else
                                        {
                                            contactModels = ConvertFileToContactModel(itemData.ImportDatas);
                                        }
                                    }
                                    else if (bases is ARCalendarViewModel)
                                    {
                                        ARCalendarViewModel calendarViewModel = bases as ARCalendarViewModel;
                                        this.arCommunicate = calendarViewModel._httpCalendar;
                                        this.arCommunicate.IsSkip = false;
                                    }

                                    // Shared block for every category that picked a communicator:
                                    // the handlers attach here, the category-specific import runs,
                                    // and then the handlers are removed and the communicator is
                                    // disposed and cleared.
                                    if (this.arCommunicate != null)
                                    {   
                                        this.arCommunicate.TransferProgressEvent += ArCommunicate_TransferProgressEvent;
                                        this.arCommunicate.SingleTransferItemEvent += ArCommunicate_SingleTransferItemEvent;
                                        this.arCommunicate.SingleTransferSuccessEvent += ArCommunicate_SingleTransferSuccessEvent;
                                        this.arCommunicate.SingleTransferItemErrorEvent += ArCommunicate_SingleTransferItemErrorEvent;
                                        this.arCommunicate.ImportFailedEvent += ArCommunicate_ImportFailedEvent;
                                        // Distinct is called before the import when the shared
                                        // IsDistinctSelect option is on.
                                        if (ProgramCaches.getInstence().IsDistinctSelect)
                                        {
                                            this.arCommunicate.Distinct();
                                        }

                                        if (itemData.ItemCategory == MenuItemCategory.Contacts)
                                        {
                                            HttpContact httpContact = (bases as ARContactViewModel)?._httpContact;
                                            if (httpContact != null)
                                            {

                                                // Head images are uploaded before the contacts. A
                                                // photo held only as bytes gets a new headImage; a
                                                // headImage whose value is a local file path has
                                                // that value replaced by the id the upload returns.
                                                foreach (HttpContactModel contactModel in contactModels)
                                                {
                                                    // A skip stops the head-image uploads; the contacts
                                                    // are then recorded as failed instead of imported.
                                                    if (IsSkip) break;
                                                    if (contactModel.contactPhoto != null && contactModel.headImage == null)
                                                    {
                                                        string headId;
                                                        byte[] tempImgs = contactModel.contactPhoto;
                                                        // Images over 300000 bytes are scaled to 60 by 60
                                                        // before upload; smaller ones are sent unchanged.
                                                        if (tempImgs != null && tempImgs.Length > 300000)
                                                        {
                                                            tempImgs = ImageHelper.GetScalingImageData(tempImgs, 60, 60);
                                                        }

                                                        // The code treats the result "0000" as success; on
                                                        // any other result the contact gets no head image.
                                                        if (httpContact.UploadContatHeadImg(tempImgs, out headId) == "0000")
                                                        {
                                                            HttpStringValues tempheadImage = new HttpStringValues();
                                                            tempheadImage.isdelete = true;
                                                            tempheadImage.value = headId;
                                                            tempheadImage.dataid = 0;
                                                            contactModel.headImage = tempheadImage;
                                                            contactModel.isImage = true;
                                                        }
                                                    }
                                                    else if (!string.IsNullOrEmpty(contactModel.headImage?.value) && File.Exists(contactModel.headImage.value))
                                                    {
                                                        // The progress handler is detached during this
                                                        // upload so the upload does not move the bar, and it
                                                        // is reattached right after.
                                                        this.arCommunicate.TransferProgressEvent -= ArCommunicate_TransferProgressEvent;
                                                        string tempFile = contactModel.headImage.value;
                                                        byte[] tempImgs = ImageHelper.GetImageFileBytes(tempFile);
                                                        if (tempImgs != null && tempImgs.Length > 300000)
                                                        {
                                                            tempImgs = ImageHelper.GetScalingImageData(tempImgs, 60, 60);
                                                        }

                                                        string headId;
                                                        string result = httpContact.UploadContatHeadImg(tempImgs, out headId);
                                                        this.arCommunicate.TransferProgressEvent += ArCommunicate_TransferProgressEvent;
                                                        if (result == "0000")
                                                        {
                                                            contactModel.headImage.value = headId;
                                                        }

                                                        // The temporary image file is deleted whether or not
                                                        // the upload succeeded, and errors from the delete
                                                        // are ignored.
                                                        try
                                                        {
                                                            File.Delete(tempFile);
                                                        }
                                                        catch
                                                        {

                                                        }
                                                    }
                                                }
                                            }

                                            if (!IsSkip)
                                            {
                                                this.arCommunicate.Import(contactModels);
                                            }
                                            else
                                            {
                                                foreach (HttpContactModel contactModel in contactModels)
                                                {
                                                    TransferRestartManager.GetInstance().AddFailedData(itemData.ItemCategory, contactModel);
                                                }
                                            }
                                        }
                                        else if (itemData.ItemCategory == MenuItemCategory.Calendar)
                                        {
                                            // Each event is assigned to the calendar selected on
                                            // the page, else to the first calendar listed, else
                                            // keeps its own calendarId. Objects that are not
                                            // events are dropped, and with no TransferData an
                                            // empty list is imported.
                                            List<HttpCalendarEventModel> calendarModels = new List<HttpCalendarEventModel>();
                                            if (itemData.TransferData != null && bases is ARCalendarViewModel)
                                            {
                                                ARCalendarViewModel calendarViewModel = bases as ARCalendarViewModel;
                                                foreach (object model in itemData.TransferData)
                                                {
                                                    HttpCalendarEventModel eventModel = model as HttpCalendarEventModel;
                                                    if (eventModel != null)
                                                    {
                                                        if (calendarViewModel.SelectedCalendar != null)
                                                        {
                                                            eventModel.calendarId = calendarViewModel.SelectedCalendar._calendarEventModel.calendarId;
                                                        }
                                                        else if (calendarViewModel.AllCalendarEvent != null && calendarViewModel.AllCalendarEvent.Count > 0)
                                                        {
                                                            eventModel.calendarId = calendarViewModel.AllCalendarEvent[0]._calendarEventModel.calendarId;
                                                        }
                                                        calendarModels.Add(eventModel);
                                                    }
                                                }
                                            }
                                            this.arCommunicate.Import(calendarModels);
                                        }
                                        else if (itemData.ItemCategory == MenuItemCategory.CallHistory)
                                        {
                                            // callLogModels was filled from TransferData in the
                                            // ARCallLogsViewModel branch above.
                                            this.arCommunicate.Import(callLogModels);
                                        }
                                        else if (itemData.ItemCategory == MenuItemCategory.Message)
                                        {
                                            if (this.ImportDownLoadMessageEvent != null)
                                            {
                                                this.ImportDownLoadMessageEvent(LanguageResManager.GetResourceValue(""));
                                            }

                                            // Message threads are imported one at a time. The
                                            // attachment progress handler stays attached for the
                                            // whole category, while the normal handlers come off
                                            // during each thread's attachment uploads.
                                            List<HttpThreadsEntity> tempList = new List<HttpThreadsEntity>();
                                            this.arCommunicate.TransferProgressEvent += ImportMessageAttachment_Progress;
                                            // This first pass only counts attachments across all
                                            // threads, giving the total that
                                            // ImportMessageAttachment_Progress divides by.
                                            foreach (var transferItem in itemData.TransferData)
                                            {
                                                HttpThreadsEntity threads = transferItem as HttpThreadsEntity;
                                                if (threads.smsList != null && threads.smsList.Count > 0)
                                                {
                                                    foreach (var sms in threads.smsList)
                                                    {
                                                        if (sms.partList != null && sms.partList.Count > 0)
                                                        {
                                                            totalAttachCount += sms.partList.Count;
                                                        }
                                                    }
                                                }
                                            }

                                            foreach (var transferItem in itemData.TransferData)
                                            {
                                                // Distinct is applied again before each thread.
                                                if (ProgramCaches.getInstence().IsDistinctSelect)
                                                {
                                                    this.arCommunicate.Distinct();
                                                }

                                                tempList.Clear();
                                                HttpThreadsEntity threads = transferItem as HttpThreadsEntity;
                                                if (this.ImportDownLoadMessageEvent != null)
                                                {
                                                    this.ImportDownLoadMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_ToAndroid_ImportItem"), threads.threadsname));
                                                }

                                                // With the normal handlers detached, upload progress
                                                // reaches only ImportMessageAttachment_Progress, and
                                                // upload events are not counted as imported items.
                                                this.arCommunicate.TransferProgressEvent -= ArCommunicate_TransferProgressEvent;
                                                this.arCommunicate.SingleTransferItemEvent -= ArCommunicate_SingleTransferItemEvent;
                                                this.arCommunicate.SingleTransferSuccessEvent -= ArCommunicate_SingleTransferSuccessEvent;
                                                this.arCommunicate.SingleTransferItemErrorEvent -= ArCommunicate_SingleTransferItemErrorEvent;
                                                this.arCommunicate.ImportFailedEvent -= ArCommunicate_ImportFailedEvent;
                                                if (threads.smsList != null && threads.smsList.Count > 0)
                                                {
                                                    foreach (var sms in threads.smsList)
                                                    {
                                                        if (sms.partList != null && sms.partList.Count > 0)
                                                        {
                                                            try
                                                            {
                                                                foreach (var att in sms.partList)
                                                                {
                                                                    string id;
                                                                    // A successful upload replaces the part's name with
                                                                    // the returned id, and a failed one sets it to an
                                                                    // empty string. currentAttachCount counts every part
                                                                    // tried.
                                                                    if ((this.arCommunicate as HttpSMS).UploadSMSAtta(att, out id) == "0000")
                                                                    {
                                                                        att.name = id;
                                                                    }
                                                                    else
                                                                    {
                                                                        att.name = "";
                                                                    }

                                                                    currentAttachCount++;
                                                                }
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                // An exception stops only the remaining parts of
                                                                // this message; it is logged and the next message
                                                                // continues.
                                                                LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", e.Message, e.StackTrace));
                                                            }
                                                        }
                                                    }
                                                }

                                                // The bar handler is reattached only when the
                                                // category has no attachments at all; otherwise
                                                // thread progress reaches the bar only through the
                                                // attachment handler.
                                                if (totalAttachCount == 0)
                                                {
                                                    this.arCommunicate.TransferProgressEvent += ArCommunicate_TransferProgressEvent;
                                                }

                                                this.arCommunicate.SingleTransferItemEvent += ArCommunicate_SingleTransferItemEvent;
                                                this.arCommunicate.SingleTransferSuccessEvent += ArCommunicate_SingleTransferSuccessEvent;
                                                this.arCommunicate.SingleTransferItemErrorEvent += ArCommunicate_SingleTransferItemErrorEvent;
                                                this.arCommunicate.ImportFailedEvent += ArCommunicate_ImportFailedEvent;
                                                tempList.Add(transferItem as HttpThreadsEntity);
                                                // tempList holds only this thread, so each Import
                                                // call sends one thread.
                                                this.arCommunicate.Import(tempList);
                                            }
                                            // Detached after the last thread; the normal handlers
                                            // are removed in the shared cleanup below.
                                            this.arCommunicate.TransferProgressEvent -= ImportMessageAttachment_Progress;
                                        }
                                        else
                                        {
                                            //Convert video/audio
                                            if (itemData.ItemCategory == MenuItemCategory.Movies || itemData.ItemCategory == MenuItemCategory.Music)
                                            {
                                                // CheckConvertFile leaves only supported files in
                                                // ImportDatas and returns the others. The converted
                                                // outputs are appended, so the list ends up as
                                                // supported originals plus conversion results.
                                                converter.needConvertFileList = CheckConvertFile(itemData.ImportDatas);
                                                if (converter.needConvertFileList.Count > 0)
                                                {
                                                    converter.ConvertFileNameEvent += ConvertFileNameEvent;
                                                    converter.ConvertProgressEvent += ConvertProgressEvent;
                                                    converter.ConvertAllCompleteEvent += ConvertAllCompleteEvent;
                                                    List<string> outPaths = converter.ConvertFile();
                                                    converter.ConvertFileNameEvent -= ConvertFileNameEvent;
                                                    converter.ConvertProgressEvent -= ConvertProgressEvent;
                                                    converter.ConvertAllCompleteEvent -= ConvertAllCompleteEvent;
                                                    if (outPaths != null)
                                                    {
                                                        itemData.ImportDatas.AddRange(outPaths);
                                                    }
                                                }
                                            }

                                            //Import one click
                                            if (!IsSkip)
                                            {
                                                // An empty list imports nothing.
                                                if (itemData.ImportDatas.Count > 0)
                                                {
                                                    if (itemData.ItemCategory == MenuItemCategory.PhotoLibrary)
                                                    {
                                                        // Photo library items go into a device folder named
                                                        // after the directory of the first file; a first
                                                        // path inside a folder named Holiday gives the
                                                        // folder name Holiday.
                                                        string folderName = itemData.ImportDatas[0];
                                                        folderName = new FileInfo(folderName).Directory.Name;
                                                        this.arCommunicate.ImportDocument(itemData.ImportDatas, folderName, true);
                                                    }
                                                    else
                                                    {
                                                        this.arCommunicate.Import(itemData.ImportDatas);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A skip here records every path of this category,
                                                // after any conversion, as failed.
                                                foreach (string path in itemData.ImportDatas)
                                                {
                                                    TransferRestartManager.GetInstance().AddFailedData(itemData.ItemCategory, path);
                                                }
                                            }
                                        }

                                        // The cleanup runs after every category branch, so the
                                        // next category picks and attaches its own communicator.
                                        this.arCommunicate.TransferProgressEvent -= ArCommunicate_TransferProgressEvent;
                                        this.arCommunicate.SingleTransferItemEvent -= ArCommunicate_SingleTransferItemEvent;
                                        this.arCommunicate.SingleTransferSuccessEvent -= ArCommunicate_SingleTransferSuccessEvent;
                                        this.arCommunicate.ImportFailedEvent -= ArCommunicate_ImportFailedEvent;
                                        this.arCommunicate.DisposeAndroidCommunicate();
                                        this.arCommunicate = null;
                                    }

                                    // Pages that implement IRefreshAndDel are refreshed after
                                    // their category is imported.
                                    IRefreshAndDel refresh = bases as IRefreshAndDel;
                                    if (refresh != null)
                                    {
                                        refresh.Refresh();
                                    }

                                    exportAverageProgress = exportProgressValue;
                                }

                                // Moves on to the next bar slice; this is also reached when the
                                // page view model was missing.
                                currentExportCount++;
                            }


                        }

                        // SetSMSApp runs once after all categories whenever a Message category was
                        // prepared, including a skipped one.
                        if (_prepareTracks.FirstOrDefault(p => p.ItemCategory == MenuItemCategory.Message) != null)
                        {
                            SetAndroidSMSDefaultAppManager setAndroidSMSDefaultAppManager = new SetAndroidSMSDefaultAppManager(currentDevice);
                            setAndroidSMSDefaultAppManager.SetSMSApp();
                        }

                        // The bar and the average progress are set full regardless of how many
                        // items succeeded.
                        exportAverageProgress = 100;
                        TransferProgress = _probarWidth;
                        DateTime endTime = DateTime.Now;
                        // The elapsed time is the absolute tick difference since construction; two
                        // moments 90 seconds apart log Import Time:90.
                        TimeSpan startTicks = new TimeSpan(startDateTime.Ticks);
                        TimeSpan endTicks = new TimeSpan(endTime.Ticks);
                        TimeSpan ts1 = startTicks.Subtract(endTicks).Duration();
                        LogMessager.WriteInfo("Import Time:" + ts1.TotalSeconds);
                        ResultDataManager resultData1 = ResultDataManager.getInstence();

                        // Completion order: the count title first, then TransferComplete, then
                        // removal of the converter's temporary files.
                        OnTransferCountEvent(SuccessCount, TotalCount);
                        TransferComplete();

                        // Clear temp file
                        SyncLibrary.Converter.ConvertTools.iTunesConvertToAndroid.GetInstance(false).DeleteTempFile();
                    }
                    else
                    {
                        OnTransferCountEvent(SuccessCount, TotalCount);
                        TransferComplete();
                    }
                }
                else
                {
                    OnTransferCountEvent(SuccessCount, TotalCount);
                    TransferComplete();
                }
            }
            else
            {
                OnTransferCountEvent(SuccessCount, TotalCount);
                TransferComplete();
            }
        }

        /// <summary>
        /// Splits files in place. Existing files whose extension is in supportFile stay in the
        /// list; existing files with any other extension are removed and returned for conversion;
        /// missing files are removed and dropped. For example, a.MP4, b.mkv and a missing c.avi
        /// leave [a.MP4] and return [b.mkv].
        /// </summary>
        private List<string> CheckConvertFile(List<string> files)
        {
            List<string> tempPath = new List<string>();
            if (files != null)
            {
                for (int i = 0; i < files.Count; i++)
                {
                    if (File.Exists(files[i]))
                    {
                        string eName = Path.GetExtension(files[i]);
                        if (supportFile.FirstOrDefault(p => p == eName?.ToLower()) != null)
                        {
                            continue;
                        }

                        tempPath.Add(files[i]);
                    }
                    // i is stepped back after RemoveAt so the element that moved into index i is
                    // not skipped; the continue above keeps supported files without removing them.
                    files.RemoveAt(i);
                    i--;
                }
            }

            return tempPath;
        }

        /// <summary>
        /// Holds the converter's current file so ConvertProgressEvent can repeat its name; progress
        /// 45 appends " (45%)" to the message.
        /// </summary>
        string currConvertFileName = "";
        private void ConvertFileNameEvent(string fileName)
        {
            currConvertFileName = fileName;
            CurrTranferFile = string.Format(LanguageResManager.GetResourceValue("ImportSync_id_13"), fileName);
            if (ImportDownLoadMessageEvent != null)
            {
                ImportDownLoadMessageEvent(CurrTranferFile);
            }
        }

        private void ConvertProgressEvent(double progress)
        {
            CurrTranferFile = string.Format(LanguageResManager.GetResourceValue("ImportSync_id_13"), currConvertFileName) + " (" + progress + "%)";
            if (ImportDownLoadMessageEvent != null)
            {
                ImportDownLoadMessageEvent(CurrTranferFile);
            }
        }

        /// <summary>
        /// totalAttachCount is the attachment total for the message category and currentAttachCount
        /// the number of parts tried so far; TransferAllData adds to both.
        /// </summary>
        double totalAttachCount = 0;
        double currentAttachCount = 0;
        private void ImportMessageAttachment_Progress(double progress)
        {
            // Folds one upload's percentage into the attachment total before the slice mapping.
            // With 10 attachments, 3 done and the current one at 50, progress becomes (3 + 0.5) /
            // 10 * 100 = 35, which ArCommunicate_TransferProgressEvent then places in the
            // category's slice.
            progress = (currentAttachCount + progress / 100) / (totalAttachCount) * 100;
            ArCommunicate_TransferProgressEvent(progress);
        }

        /// <summary>
        /// Failed items go to TransferRestartManager under the type the communicator reports.
        /// </summary>
        private void ArCommunicate_ImportFailedEvent(int type, object data)
        {
            TransferRestartManager.GetInstance().AddFailedData(type, data);
        }

        private void ConvertAllCompleteEvent(List<string> newFilePathList)
        {
        }

        /// <summary>
        /// Only signals that an item failed; the message and error code are not passed on.
        /// </summary>
        private void ArCommunicate_SingleTransferItemErrorEvent(string message, string errorCode)
        {
            if (this.ImportDownLoadErrorEvent != null)
            {
                this.ImportDownLoadErrorEvent();
            }
        }

        public void StopImportFile()
        {

        }

        /// <summary>
        /// Transfer medias to android.
        /// </summary>
        private void TransferMedia()
        {
            // A single slice: with currentExportCount at 0, an item progress of 40 maps straight
            // to 40% of the bar.
            exportItemCount = 1;
            if (currentMenu != null)
            {
                TransferMsg = string.Format(LanguageResManager.GetResourceValue("DownloadListPageImportProgressTips"), currentMenu.MenuItemName);
            }
            else
            {
                TransferMsg = LanguageResManager.GetResourceValue("ImportSync_id_20");
            }

            // The handlers are attached only for this import and removed before the communicator
            // is disposed below.
            if (this.arCommunicate != null)
            {
                this.arCommunicate.TransferProgressEvent += ArCommunicate_TransferProgressEvent;
                this.arCommunicate.SingleTransferItemEvent += ArCommunicate_SingleTransferItemEvent;
                //To handle the single item transfer success event whiel importing items to android device
                this.arCommunicate.SingleTransferSuccessEvent += ArCommunicate_SingleTransferSuccessEvent;

                if (ProgramCaches.getInstence().IsDistinctSelect)
                {
                    this.arCommunicate.Distinct();
                }

                bool ImportPhotoDocumentSuccess = false;

                // A PhotoLibrary run with a target folder imports into that folder; otherwise the
                // menu category chooses the import form.
                if (this.menuItem == MenuItemCategory.PhotoLibrary && !string.IsNullOrEmpty(photoNodes))
                {
                    ImportPhotoDocumentSuccess = true;
                }

                if (ImportPhotoDocumentSuccess)
                {
                    this.arCommunicate.ImportDocument(fileArray, photoNodes, false);
                }
                else
                {
                    if (menuItem == MenuItemCategory.Contacts)
                    {
                        // Each path is parsed as a contact file, and all contacts found are sent
                        // in one Import call.
                        List<HttpContactModel> contactModels = ConvertFileToContactModel(fileArray);
                        this.arCommunicate.Import(contactModels);
                    }
                    else if (menuItem == MenuItemCategory.Movies || menuItem == MenuItemCategory.Music)
                    {
                        //Convert video type
                        iTunesConvertToAndroid converter = iTunesConvertToAndroid.GetInstance(true);
                        // All of fileArray goes to the converter without CheckConvertFile, and
                        // only the paths ConvertFile returns are imported; a null result imports
                        // nothing.
                        converter.needConvertFileList = fileArray;

                        converter.ConvertFileNameEvent += ConvertFileNameEvent;
                        converter.ConvertProgressEvent += ConvertProgressEvent;
                        converter.ConvertAllCompleteEvent += ConvertAllCompleteEvent;

                        List<string> outPaths = converter.ConvertFile();
                        converter.ConvertFileNameEvent -= ConvertFileNameEvent;
                        converter.ConvertProgressEvent -= ConvertProgressEvent;
                        converter.ConvertAllCompleteEvent -= ConvertAllCompleteEvent;

                        if (outPaths != null)
                        {
                            if (!IsSkip)
                            {
                                this.arCommunicate.Import(outPaths);
                            }
                            else
                            {
                                foreach (string path in outPaths)
                                {
                                    // A skip during conversion records each converted output path
                                    // as failed instead of importing it.
                                    TransferRestartManager.GetInstance().AddFailedData(menuItem, path);
                                }
                            }
                        }
                    }
                    else
                    {
                        this.arCommunicate.Import(fileArray);
                    }
                }

                this.arCommunicate.TransferProgressEvent -= ArCommunicate_TransferProgressEvent;
                this.arCommunicate.SingleTransferItemEvent -= ArCommunicate_SingleTransferItemEvent;
                this.arCommunicate.SingleTransferSuccessEvent -= ArCommunicate_SingleTransferSuccessEvent;
                this.arCommunicate.DisposeAndroidCommunicate();
            }
            else if (this.currentDetailInfo != null && this.currentDetailInfo is ARAppViewModel)
            {
                // App runs: the app view model installs fileArray, and the confirm dialog shows
                // when at least one install succeeded.
                ARAppViewModel apkViewModel = this.currentDetailInfo as ARAppViewModel;
                apkViewModel.TransferFileInfoEvent += ArCommunicate_SingleTransferItemEvent;
                apkViewModel.TransferProgressEvent += ArCommunicate_TransferProgressEvent;
                apkViewModel.ImportResultEvent += importResult_SingleTransferSuccessEvent;
                apkViewModel.InstallSelectedApplication(fileArray);
                apkViewModel.TransferFileInfoEvent -= ArCommunicate_SingleTransferItemEvent;
                apkViewModel.TransferProgressEvent -= ArCommunicate_TransferProgressEvent;
                apkViewModel.ImportResultEvent -= importResult_SingleTransferSuccessEvent;
                apkViewModel._httpApp.DisposeAndroidCommunicate();
                if (SuccessCount > 0)
                {
                    AppConfirmViewModel confirmViewModel = new AppConfirmViewModel(2);
                    confirmViewModel.Show();
                }
            }

            // The bar is set full, and the completion steps run in the same order as in
            // TransferAllData.
            TransferProgress = _probarWidth;
            DateTime endTime = DateTime.Now;
            TimeSpan startTicks = new TimeSpan(startDateTime.Ticks);
            TimeSpan endTicks = new TimeSpan(endTime.Ticks);
            TimeSpan ts1 = startTicks.Subtract(endTicks).Duration();
            LogMessager.WriteInfo("Import Time:" + ts1.TotalSeconds);
            ResultDataManager resultData = ResultDataManager.getInstence();

            OnTransferCountEvent(SuccessCount, TotalCount);
            TransferComplete();

            // Clear temp file
            SyncLibrary.Converter.ConvertTools.iTunesConvertToAndroid.GetInstance(false).DeleteTempFile();
        }

        /// <summary>
        /// Adds the reported count for each successful item and raises ImportDownLoadCompletedEvent
        /// once per success; totalCount is not used, and failures change nothing here.
        /// </summary>
        private void ArCommunicate_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
            {
                SuccessCount += count;
                if (this.ImportDownLoadCompletedEvent != null)
                {
                    this.ImportDownLoadCompletedEvent();
                }
            }
        }

        /// <summary>
        /// Result handler for app installs; only successes are added to SuccessCount.
        /// </summary>
        private void importResult_SingleTransferSuccessEvent(bool isSucess, int count)
        {
            if (isSucess)
            {
                SuccessCount += count;
            }
        }

        /// <summary>
        /// CurrTranferFile is set on the UI thread through Dispatcher.Invoke. With no Application,
        /// nothing is updated and no message is raised.
        /// </summary>
        private void ArCommunicate_SingleTransferItemEvent(string itemName)
        {
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CurrTranferFile = itemName;
            }
            ));
            if (this.ImportDownLoadMessageEvent != null)
            {
                this.ImportDownLoadMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_ToAndroid_ImportItem"), itemName));
            }
        }

        private void ArCommunicate_TransferProgressEvent(double progress)
        {
            // Maps an item's 0 to 100 progress into its slice of the whole run. With 3 slices,
            // slice 1 and item progress 60 give (1 + 0.6) / 3 * 100 ≈ 53.3, which times 360 and
            // rounded gives a bar width of 192.
            progress = (currentExportCount + progress / 100) / exportItemCount * 100;
            double i = Math.Round(_probarWidth * progress / 100, 2);
            // Values beyond _mediaWidth are dropped, so the bar never passes its cap.
            if (i > _mediaWidth)
            {
                return;
            }

            // The wait animation stops once the bar is wider than one pixel.
            OnCloseProgressWaitAnimation(i);
            if (i > _mediaWidth)
            {
                TransferProgress = _mediaWidth;
            }
            else
            {
                TransferProgress = i;
            }
            if (this.ImportDownLoadProgressValueEvent != null)
            {
                // Listeners get the overall percentage, not the pixel width.
                this.ImportDownLoadProgressValueEvent(progress, true);
            }
        }

        /// <summary>
        /// convert contact file to contact model
        /// </summary>
        /// <param name="contactFiles"></param>
        /// <returns></returns>
        private List<HttpContactModel> ConvertFileToContactModel(List<string> contactFiles)
        {
            // One file may hold several contacts, and each becomes a service model. Files that
            // load nothing add nothing, and an empty input list gives an empty result.
            List<HttpContactModel> ret = new List<HttpContactModel>();
            foreach (string itemPath in contactFiles)
            {
                //Access contact file
                List<AndroidContactDataModel> contactsInfo = AndroidContactReaderHelper.LoadContact(itemPath);

                if (contactsInfo != null && contactsInfo.Count > 0)
                {
                    foreach (AndroidContactDataModel contactDetailInfo in contactsInfo)
                    {
                        ret.Add(contactDetailInfo.ToSeverceContactModel());
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Show user import result 
        /// </summary>
        /// <param name="success">Success count</param>
        /// <param name="transferCount">Import total count</param>
        private void OnTransferCountEvent(int success, int transferCount)
        {
            // Fills the completion title with the counts, for example 8 of 10.
            CompleteTitleControl.CreateNewTransferCompleteTitle(success, transferCount, CommandType.None);
        }

        /// <summary>
        /// Transfer complete
        /// </summary>
        private void TransferComplete()
        {
            // Runs once at the end of every path. The switch from the info view to the completion
            // view happens only when SoftwareInfo.IsRegister is true; otherwise the info view
            // stays.
            IsTransferComplete = true;
            TransferProgress = _probarWidth;
            TransferImgVisual = Visibility.Hidden;
            if (SoftwareInfo.IsRegister)
            {
                TransferInfoVisual = Visibility.Collapsed;
                TransferCompleteVisual = Visibility.Visible;
                TransferCompleteImgVisual = Visibility.Visible;
            }
            // The result links are built and the animations stopped on the UI thread before
            // ImportCompletedEvent and then ImportDownLoadCompletedEvent are raised.
            CreateExportViewFiles();
            StopTransferAnimation();
            if (this.ImportCompletedEvent != null)
            {
                this.ImportCompletedEvent(this.SuccessCount, this.TotalCount);
            }

            if (this.ImportDownLoadCompletedEvent != null)
            {
                this.ImportDownLoadCompletedEvent();
            }

            // The shared flags are reset here, so the rest of the program sees the transfer as
            // over.
            ProgramCaches caches = ProgramCaches.getInstence();
            caches.IsAirSyncing = false;
            caches.IsTransferComplete = true;

            // A full garbage collection is forced after each run.
            System.GC.Collect();
        }

        /// <summary>
        /// Stop transfer animation
        /// </summary>
        private void StopTransferAnimation()
        {
            if (Application.Current == null)
            {
                return;
            }

            // Both controls are optional, and either may be null.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (ExprotControl != null)
                {
                    ExprotControl.StopAnimationContorl();
                }
                iTunesToAndroidControl?.StopWaitAnimation();
            }));
        }

        /// <summary>
        /// Create export complete ui
        /// </summary>
        private void CreateExportViewFiles()
        {
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // ViewFileTextBlock is rebuilt on each call, with buttons placed as inlines.
                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.FontSize = 13;
                CommandTransferMore = new RelayCommand((p) =>
                {
                    OnBackViewCommand();
                });
                ResultDataManager resultManager = ResultDataManager.getInstence();
                // With any skipped or failed items, the block shows a view-files link, a "|"
                // separator and a link to the result window. Otherwise it shows a tip sentence
                // followed by a single view-files button.
                if (resultManager.SkipCount > 0 || resultManager.FailedCount > 0)
                {
                    FontButtonControl backIOSData = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backIOSData.ButtonText = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");
                    backIOSData.Margin = new Thickness(0, 0, 0, -3);
                    backIOSData.Command = new RelayCommand((parms) =>
                    {
                        OnBackViewCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(backIOSData);

                    FontButtonControl lineIcon = UITools.CreateReviewBtn("BackViewBtnStyle");
                    lineIcon.ButtonText = "|";
                    lineIcon.Margin = new Thickness(10, 0, 10, -3);
                    ViewFileTextBlock.Inlines.Add(lineIcon);

                    FontButtonControl resultWindowTip = UITools.CreateReviewBtn("BackViewBtnStyle");
                    resultWindowTip.ButtonText = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                    resultWindowTip.Margin = new Thickness(0, 0, 0, -3);
                    resultWindowTip.Command = new RelayCommand((parms) =>
                    {
                        OnResultWindowCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(resultWindowTip);

                }
                else
                {
                    string tipLis = LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");
                    // An empty tip resource leaves the block empty, while CommandTransferMore is
                    // already set.
                    if (string.IsNullOrEmpty(tipLis))
                    {
                        return;
                    }
                    // Only the text before the first XXXX marker is shown, followed by the button;
                    // a resource without the marker is shown whole.
                    string[] tips = tipLis.Split(new[] { "XXXX" }, StringSplitOptions.None);
                    Run txtTip = new Run();
                    txtTip.Text = tips[0];
                    txtTip.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    ViewFileTextBlock.Inlines.Add(txtTip);
                    FontButtonControl backIOSData = UITools.CreateReviewBtn("BackViewBtnStyle");
                    backIOSData.Margin = new Thickness(0, 0, 0, -3);
                    backIOSData.Command = new RelayCommand((parms) =>
                    {
                        OnBackViewCommand();
                    });
                    ViewFileTextBlock.Inlines.Add(backIOSData);
                }
            }));
        }

        //Show result window
        private void OnResultWindowCommand()
        {
            ToolsHelperView.OpenResultWindow();
        }

        /// <summary>
        /// return to device main window
        /// </summary>
        public void OnBackViewCommand()
        {
            // Raises CloseExportViewEvent, then resets this run's completion flag and shows the
            // search control again.
            AnyDroid.Share.ShareHelper.GetInstence().CheckIsShare();
            if (this.CloseExportViewEvent != null)
            {
                this.CloseExportViewEvent();
            }

            CleanCaches();
            ProgramCaches caches = ProgramCaches.getInstence();
            caches.MainWindowVM.SetSearchControlVisibility(true);
            caches.MainWindowVM.LanguageMenuEnabled = false;
        }

        /// <summary>
        /// Show animation
        /// </summary>
        private void OnProgressWaitAnimation()
        {
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // During the wait the bar shows full. The animation on iTunesToAndroidControl is
                // started only when ExprotControl is set.
                if (ExprotControl != null)
                {
                    TransferProgress = _probarWidth;
                    ExprotControl.StartWaitAnimation();
                    iTunesToAndroidControl?.StartWaitAnimation();
                }
                if (allExportControl != null)
                {
                    TransferProgress = _probarWidth;
                    allExportControl.StartWaitAnimation();
                }
            }));
        }

        /// <summary>
        /// Close animation
        /// </summary>
        /// <param name="width"></param>
        private void OnCloseProgressWaitAnimation(double width)
        {
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Widths of one pixel or less keep the wait animation running. Each control is
                // stopped only if it is present, and the export controls only if they report an
                // animation running.
                if (width > 1)
                {
                    if (ExprotControl != null)
                    {
                        if (ExprotControl.IsAnimation)
                        {
                            ExprotControl.StopWaitAnimation();
                        }
                    }
                    iTunesToAndroidControl?.StopWaitAnimation();

                    //all data control
                    if (allExportControl != null)
                    {
                        if (allExportControl.IsAnimation)
                        {
                            allExportControl.StopWaitAnimation();
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Clean trsfer cahces
        /// </summary>
        public void CleanCaches()
        {
            // Clears the completion and limit-window flags and forces a garbage collection.
            IsTransferComplete = false;
            IsLimitWinOcurd = false;

            System.GC.Collect();
        }
    }
}
