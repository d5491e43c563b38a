/*
 * Moves content that the user selected on one Android device over to a target Android device, and
 * reports the progress to a transfer view. StartProgress runs the work in two phases on background
 * threads. First, ParseAndroidToDeviceData asks each selected detail view model for the items to
 * send, stores them in the matching toDeviceInfors entry and sums InforTotalCount. Then
 * ToInformationDevice hands each cached list back to its view model's AndroidDataToAndroidDevice
 * and counts results from ImportResultEvent. Progress is kept as a percentage in
 * exportProgressValue or ProgressValue, turned into a width on a 360-wide bar and published
 * through TransferProgress and CloneSingleSyncProgressEvent. Every run ends in TransferComplete,
 * which shows the finished state, builds the result links, clears the shared collections and
 * raises the completion events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using AndroidTransfer.Model;
using SyncLibrary;
using AndroidTransfer.Utilities;
using System.Windows.Controls;
using AndroidTransfer.View.ViewControl.MergeClone;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using AndroidTransfer.ViewModel.AndroidViewModel;
using CommonModelLibrary.Model;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AdHttpCommLibrary.Model;
using ToolsHelper.SysLog;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.Controls;
using ToolsHelper.ResultData;
using System.IO;
using ToolsHelper.GoogleTracing;
using AndroidTransfer.Utilities.Android;
using AndroidTransfer.AnyDroid.Share;

namespace AndroidTransfer.ViewModel.ControlViewModel
{
    /// <summary>
    /// Subclass of ImportViewModelBase. SuccessCount, TotalCount, IsSkip, CheckSuspendThread,
    /// currentDetailInfo and the message and visibility properties set below are not declared in
    /// this class, so they come from the base.
    /// </summary>
    public class AndroidToAndroidDeviceViewModel : ImportViewModelBase
    {
        /// <summary>
        /// Read by the constructor. When false, the transfer type is derived from the chosen
        /// categories and images may be set. When true, CheckToDeviceTypes receives null and the
        /// type falls back to Info.
        /// </summary>
        public bool _isCopyDBTransfering = false;
        #region event
        /// <summary>
        /// Receives a bar width in the same units as _probarWidth (0 to 360), not a percentage.
        /// Every progress path clamps the width to _probarWidth before raising it.
        /// </summary>
        public delegate void CloneSingleSyncProgressHandler(double progressWidth);
        public event CloneSingleSyncProgressHandler CloneSingleSyncProgressEvent;
        /// <summary>
        /// Receives display text: the preparing message, a formatted file name during gathering, or
        /// the raw import tips during the write phase.
        /// </summary>
        public delegate void CloneCurrentSyncFileNameChangedHandler(string syncFileName);
        public event CloneCurrentSyncFileNameChangedHandler CloneSyncFileNameChangedEvent;
        public delegate void CloneSyncErrorHandler();
        public event CloneSyncErrorHandler CloneSyncErrorEvent;
        /// <summary>
        /// Raised last among the events in TransferComplete, with SuccessCount and TotalCount as
        /// they stand at that moment.
        /// </summary>
        public delegate void CloneAllProgressFinishedHandler(int exportCount, int totalCount);
        public event CloneAllProgressFinishedHandler CloneAllProgressFinishedEvent;
        public delegate void ReadyCloneToDeviceHandler(double currCount, double totalCount);
        public event ReadyCloneToDeviceHandler ReadyCloneToDeviceEvnet;
        /// <summary>
        /// Raised by OnBackViewCommand with this instance, so the owner knows which view model's
        /// view to close.
        /// </summary>
        public delegate void ClosetoDeviceViewHandler(AndroidToAndroidDeviceViewModel toDeviceVM);
        public event ClosetoDeviceViewHandler ClosetoDeviceViewEvent;
        /// <summary>
        /// Raised by TransferComplete after the selection and caches are cleared, and before
        /// CloneAllProgressFinishedEvent.
        /// </summary>
        public delegate void ToDeviceCompletedHandler();
        public event ToDeviceCompletedHandler ToDeviceCompletedEvent;
        #endregion

        /// <summary>
        /// Percent already reached before the current section of the write phase.
        /// InformationAddProgress adds each new section's share on top of it.
        /// </summary>
        public double AverageProgress = 0;
        private bool _isAllToDevice;
        /// <summary>
        /// Number of sections that the write phase's 100 percent is split into.
        /// ComputeSectionPorgressLength adds to it and nothing resets it, so it accumulates across
        /// runs on the same instance.
        /// </summary>
        private double recoveryItemCount = 0;
        /// <summary>
        /// Percent (0 to 100) of the write phase. It only moves forward, because
        /// InformationAddProgress accepts a value only if it is not below this one and not above
        /// 100.
        /// </summary>
        public double ProgressValue = 0;
        /// <summary>
        /// Percent the parse bar had reached when the current category started. It is updated from
        /// exportProgressValue after each category, so the next category's share is added on top.
        /// </summary>
        public double exportAverageProgress = 0;
        /// <summary>
        /// Number of selected categories. It is the divisor that gives each category an equal share
        /// of the parse bar.
        /// </summary>
        private double exportItemCount = 0;
        /// <summary>
        /// Percent (0 to 100) of the parse phase. OnTransferProgressEvent keeps it monotonic.
        /// </summary>
        public double exportProgressValue = 0;
        public double convertAverageProgress = 0;
        private double convertItemCount = 0;
        public double convertProgressValue = 0;
        private double _probarMediaWidth = 0.0;
        private double _probarInforWidth = 0.0;
        private double _probarSystemInforWidth = 0.0;
        private double _probarCacheWidth = 0.0;
        /// <summary>
        /// Full width of the progress bar. Every percent becomes a width as _probarWidth * percent
        /// / 100, so 50 percent gives 180 and 100 percent gives 360.
        /// </summary>
        private double _probarWidth = 360;
        /// <summary>
        /// List whose non-empty state adds one progress section in ComputeSectionPorgressLength.
        /// TransferComplete clears it.
        /// </summary>
        private List<string> systemImportDatas;
        /// <summary>
        /// Maps each selected category to the detail view model that owns its data. The gathering
        /// loop and StatisticSkipItems read it, and TransferComplete clears it.
        /// </summary>
        private Dictionary<MenuItemCategory, DetailManagerBase> _toDeviceDictionary;
        /// <summary>
        /// Per-category cache that the parse phase fills and the write phase reads. The parse loop
        /// writes only keys it already finds, so a category without a prepared entry is neither
        /// stored nor counted.
        /// </summary>
        public Dictionary<MenuItemCategory, InformationCacheModel> toDeviceInfors = new Dictionary<MenuItemCategory, InformationCacheModel>();
        /// <summary>
        /// View control whose wait animation is started and stopped. Only
        /// AndroidTransferExportControl and TransferingControl are recognised; any other value,
        /// including null, makes the animation helpers do nothing.
        /// </summary>
        public UserControl ExprotControl;
        private bool isPrepareInit;
        /// <summary>
        /// Export root taken from RecoverySingle. TransferComplete deletes the contents of its Temp
        /// subfolder.
        /// </summary>
        private string exportTempPath = "";
        /// <summary>
        /// Target device. Its name goes into the title, its connection type decides the APK check,
        /// and it receives the default SMS app request after messages are written.
        /// </summary>
        private ARDeviceInfo targetAndroidDevice;
        private string targetBackupPath;
        private bool isProgressError;
        /// <summary>
        /// Set once the message view model has been given data to write. TransferComplete then asks
        /// the target to set its default SMS app.
        /// </summary>
        private bool isTransferMessage;

        #region Constructors
        /// <summary>
        /// Captures the target and the selection, sets the shared transfer type and wires
        /// CommandTransferMore to OnBackViewCommand. The completion title view model is created
        /// first because both completion paths call into it through OnTransferCountEvent.
        /// </summary>
        public AndroidToAndroidDeviceViewModel(ARDeviceInfo targetDevice, Dictionary<MenuItemCategory, DetailManagerBase> toDeviceDictionary,bool allToDevice)
        {
            _completeTitleControl = new ExportCompleteTitleViewModel(this);
            this.targetAndroidDevice = targetDevice;
            _isAllToDevice = allToDevice;
            _toDeviceDictionary = toDeviceDictionary;
            PrepareImport.getInstence().OnDispose();

            // The export path is read once here. TransferComplete later empties the Temp folder
            // beneath it.
            RecoverySingle pathsingle = RecoverySingle.CreateInstence();
            exportTempPath = pathsingle.ExportPath;
            if (!_isCopyDBTransfering)
            {
                // Sets ProgramCaches.TransferType from the selection: a specific type for one
                // media category, and Info for several categories.
                CheckToDeviceTypes(_toDeviceDictionary);
                // When everything is transferred, both ends show fixed images taken from the
                // language resources.
                if (allToDevice)
                {
                    CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHoneImg")));
                    TargetImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPodImg")));
                }
            }
            else
            {
                CheckToDeviceTypes(null);
            }
            // ResultDataManager is a shared instance. ImportTrackFile releases it again before the
            // write phase, and CreateExportViewFiles later reads its SkipCount and FailedCount.
            ResultDataManager.getInstence().ReleaseResultData();
            // The continue button goes through OnBackViewCommand, the same path as the back link
            // built in CreateExportViewFiles.
            CommandTransferMore = new RelayCommand(p =>
            {
                OnBackViewCommand();
            });
        }
        #endregion Constructors
        
        /// <summary>
        /// Chooses the picture for one side of the transfer from an IPod's device info. For the
        /// current side, only iPhones change CurrentImgPath. For the target, iPhones and iPads get
        /// their own images and every other type gets the iPod image. A null device leaves both
        /// images unchanged.
        /// </summary>
        public void SetDeviceImage(IPod _ipod, bool isCurrentDevice = true)
        {
            if (isCurrentDevice)
            {
                if (_ipod != null)
                {
                    if (_ipod.DeviceInfo.DeviceType == SyncLibrary.IPodDevice.FileSystems.DeviceTypeEnum.iPhone)
                    {
                        // Family is cast to int and compared with the listed values. A match
                        // selects the IPHonexImg resource and any other value selects IPHoneImg.
                        int productId = (int)_ipod.DeviceInfo.Family;
                        if (productId == 2021 || productId == 2023 || productId == 2024 || productId == 2022 || productId == 2025 || productId == 2026 || productId ==2027)
                        {
                            CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHonexImg")));
                        }
                        else
                        {
                            CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHoneImg")));
                        }
                    }
                }
            }
            else
            {
                if (_ipod != null)
                {
                    // Unlike the current-device branch, every device type sets an image here, and
                    // the default branch covers all types other than iPhone and iPad.
                    switch (_ipod.DeviceInfo.DeviceType)
                    {
                        case SyncLibrary.IPodDevice.FileSystems.DeviceTypeEnum.iPhone:
                            {
                                int productId = (int)_ipod.DeviceInfo.Family;
                                // Same Family test as for the current device, so a given model
                                // gets the same resource on either side.
                                if (productId == 2021 || productId == 2023 || productId == 2024 || productId == 2022 || productId == 2025 || productId == 2026 || productId == 2027)
                                {
                                    TargetImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHonexImg")));
                                }
                                else
                                {
                                    TargetImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHoneImg")));
                                }
                            }
                            break;
                        case SyncLibrary.IPodDevice.FileSystems.DeviceTypeEnum.iPad:
                            {
                                TargetImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPadImg")));
                            }
                            break;
                        default:
                            TargetImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPodImg")));
                            break;
                    }
                }
            }
        }
        
        #region Properties

        private double _inforTotalCount = 0.0;
        /// <summary>
        /// Total number of items expected in the write phase. ParseAndroidToDeviceData sums it, and
        /// InformationAddProgress divides by it. It raises no change notification.
        /// </summary>
        public double InforTotalCount
        {
            get
            {
                return _inforTotalCount;
            }
            set
            {
                _inforTotalCount = value;
            }
        }

        private double _inforAddCount = 0.0;
        /// <summary>
        /// Number of result events received in the write phase. Each event adds one, however many
        /// items it reports.
        /// </summary>
        public double InforAddCount
        {
            get
            {
                return _inforAddCount;
            }
            set
            {
                _inforAddCount = value;
            }
        }

        private BitmapSource _currentImgPath;
        /// <summary>
        /// Source device image. The setter notifies bindings through the expression-based
        /// OnPropertyChanged.
        /// </summary>
        public BitmapSource CurrentImgPath
        {
            get
            {
                return _currentImgPath;
            }
            set
            {
                _currentImgPath = value;
                base.OnPropertyChanged(() => this.CurrentImgPath);
            }
        } 

        private BitmapSource _targetImgPath;
        public BitmapSource TargetImgPath
        {
            get
            {
                return _targetImgPath;
            }
            set
            {
                _targetImgPath = value;
                base.OnPropertyChanged(() => this.TargetImgPath);
            }
        }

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
        private ICommand commandTransferMore; //继续同步按钮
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
        /// Completion title builder. It is created in the constructor and filled by
        /// OnTransferCountEvent at the end of either completion path.
        /// </summary>
        private ExportCompleteTitleViewModel _completeTitleControl;
        public ExportCompleteTitleViewModel CompleteTitleControl
        {
            get
            {
                return _completeTitleControl;
            }
            set
            {
                _completeTitleControl = value;
                base.OnPropertyChanged(() => this.CompleteTitleControl);
            }
        }

        #endregion Properties

        /// <summary>
        /// Maps the selection to the shared TransferType. A null, empty or multi-category selection
        /// gives Info. A single category gives Music for the audio group, Videos for Videos, Photo
        /// for the photo group, and Info for anything else. For example, only RingTones gives
        /// Music, while RingTones plus Videos gives Info.
        /// </summary>
        private void CheckToDeviceTypes(Dictionary<MenuItemCategory, DetailManagerBase> toDataDict)
        {
            ProgramCaches caches = ProgramCaches.getInstence();
            if (toDataDict == null || toDataDict.Count == 0)
            {
                caches.TransferType = (int)TransferTypeEnum.Info;
                return;
            }
            if (toDataDict.Count > 1)
            {
                caches.TransferType = (int)TransferTypeEnum.Info;
                return;
            }
            // Exactly one entry remains at this point, so First() is the whole selection.
            MenuItemCategory category = toDataDict.First().Key;
            if (category == MenuItemCategory.Music || category == MenuItemCategory.RingTones || category == MenuItemCategory.AudioBooks || category == MenuItemCategory.Playlists || category == MenuItemCategory.VoiceMemos)
            {
                caches.TransferType = (int)TransferTypeEnum.Music;
                return;
            }
            if (category == MenuItemCategory.Videos)
            {
                caches.TransferType = (int)TransferTypeEnum.Videos;
                return;
            }
            if (category == MenuItemCategory.Photos || category == MenuItemCategory.PhotoLibrary || category == MenuItemCategory.MyAlbums)
            {
                caches.TransferType = (int)TransferTypeEnum.Photo;
                return;
            }
            caches.TransferType = (int)TransferTypeEnum.Info;
        }

        /// <summary>
        /// Parse phase. It gathers the items to send from every selected category into
        /// toDeviceInfors, sums InforTotalCount and drives the preparing bar. It returns false on
        /// every path, and StartProgress ignores the result.
        /// </summary>
        private bool ParseAndroidToDeviceData()
        {
            LogMessager.WriteInfo("ParseAndroidToDeviceData method. start parse content to device");
            bool result = false;
            // With no selection or no target nothing is gathered and InforTotalCount stays 0, so
            // ImportTrackFile goes straight to iProgress_FileProgressCompleteEvent unless a skip
            // is set.
            if (_toDeviceDictionary == null)
            {
                LogMessager.WriteInfo("To Device Item Is Null.");
                return result;
            }

            if (targetAndroidDevice == null)
            {
                LogMessager.WriteInfo("Target Pod Object Is Null.");
                return result;
            }
            string device = targetAndroidDevice.DeviceName;
            TransferingTitle = string.Format(LanguageResManager.GetResourceValue("ToDevice_Message_Title"), device);
            TransferMsg = LanguageResManager.GetResourceValue("iCloud_id_14");
            WarnTips = LanguageResManager.GetResourceValue("TransferDevice_Message_Caution");
            
            // Only a USB-connected target gets the APK check, keyed by its serial number.
            if (targetAndroidDevice.ConnectType == DeviceConnectEnum.USB)
            {
                ARDeviceManager.getInstence().CheckDeviceIsRunAPK(targetAndroidDevice.SerialNumber);
            }
            // The bar is shown full while the wait animation runs. The first progress wider than
            // one unit stops the animation and replaces this width.
            TransferProgress = _probarWidth;
            if (CloneSingleSyncProgressEvent != null)
            {
                CloneSingleSyncProgressEvent(TransferProgress);
            }
            OnProgressWaitAnimation();

            ProgramCaches programCaches = ProgramCaches.getInstence();
            // Disables the skin menu, page buttons, search and language menu during the transfer.
            // OnBackViewCommand turns only the search control back on.
            programCaches.MainWindowVM.IsSkinMenuEnabled = false;
            programCaches.MainWindowVM.IsPageBtnEnable = false;
            programCaches.MainWindowVM.SetSearchControlVisibility(false);
            programCaches.MainWindowVM.LanguageMenuEnabled = false;
            LogMessager.WriteInfo(TransferMsg);
            if (CloneSyncFileNameChangedEvent != null)
            {
                CloneSyncFileNameChangedEvent(TransferMsg);
            }
            // Each category gets 1/exportItemCount of the parse bar; with 4 categories, each one
            // spans 25 percent.
            exportItemCount = Enumerable.Count(_toDeviceDictionary);
            foreach (var val in _toDeviceDictionary)
            {
                TracingUserAction.getInstence().CreateActionToAnayticsLibraryOneClick(CategoryEnum.Preview, val.Value.menuItemModel.ItemCategory.ToString());
                // A skip request stops the loop before the next category, so the remaining
                // categories are not gathered and ImportTrackFile then takes its skip path.
                if (IsSkip)
                {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibraryOneClick(CategoryEnum.Preview, "Stop");
                    break;
                }
                else
                {
                    CheckSuspendThread();
                    // currentDetailInfo is shared with the base class. Handlers are attached for
                    // this category and removed after it, so only the category being gathered
                    // moves the parse bar.
                    currentDetailInfo = val.Value;
                    currentDetailInfo.TransferFileInfoEvent += new DetailManagerBase.TransferFileInfoHandler(OnTransferFileInfoEvent);
                    currentDetailInfo.TransferProgressEvent += new DetailManagerBase.TransferProgressHandler(OnTransferProgressEvent);
                    // The track and app methods fill count by reference. The contact, calendar,
                    // message and call-log branches count the returned list instead.
                    int count = 0;
                    // Each view model type writes to one fixed key: video to Movies, photos to
                    // PhotoLibrary, iBooks to Document and compressed files to Compressed. If that
                    // key is missing, the gathered data is dropped and not counted.
                    if (val.Value is ARVideoViewModel)
                    {
                        ARVideoViewModel videoViewModel2Device = val.Value as ARVideoViewModel;
                        List<string> videoTracks = videoViewModel2Device.GetToDeviceTracks(_isAllToDevice, ref count);
                        if (toDeviceInfors.ContainsKey(MenuItemCategory.Movies))
                        {
                            toDeviceInfors[MenuItemCategory.Movies].VideoImportData = videoTracks;
                            InforTotalCount += count;
                        }
                    }
                    else if (val.Value is ARMusicViewModel)
                    {
                        ARMusicViewModel musicViewModel2Device = val.Value as ARMusicViewModel;
                        List<string> musicTracks = musicViewModel2Device.GetToDeviceTracks(_isAllToDevice, ref count);
                        if (toDeviceInfors.ContainsKey(MenuItemCategory.Music))
                        {
                            toDeviceInfors[MenuItemCategory.Music].MusicImportData = musicTracks;
                            InforTotalCount += count;
                        }
                    }
                    else if (val.Value is ARPhotosViewModel)
                    {
                        ARPhotosViewModel photo2Device = val.Value as ARPhotosViewModel;
                        Dictionary<string,List<string>> photoAlbum = photo2Device.GetToDeviceTracks(_isAllToDevice, ref count);
                        if (toDeviceInfors.ContainsKey(MenuItemCategory.PhotoLibrary))
                        {
                            toDeviceInfors[MenuItemCategory.PhotoLibrary].AlbumPhotoList = photoAlbum;
                            InforTotalCount += count;
                        }
                    }
                    else if(val.Value is ARiBookViewModel)
                    {
                        ARiBookViewModel iBook2Device = val.Value as ARiBookViewModel;
                        List<string> iBookfile = iBook2Device.GetToDeviceTracks(_isAllToDevice, ref count);
                        if (toDeviceInfors.ContainsKey(MenuItemCategory.Document))
                        {
                            toDeviceInfors[MenuItemCategory.Document].iBookImportData = iBookfile;
                            InforTotalCount += count;
                        }
                    }
                    else if(val.Value is ARCompressViewModel)
                    {
                        ARCompressViewModel compress2Device = val.Value as ARCompressViewModel;
                        List<string> importComFiles = compress2Device.GetToDeviceTracks(_isAllToDevice, ref count);
                        if (toDeviceInfors.ContainsKey(MenuItemCategory.Compressed))
                        {
                            toDeviceInfors[MenuItemCategory.Compressed].CompressImportData = importComFiles;
                            InforTotalCount += count;
                        }
                    }
                    else if(val.Value is ARApkViewModel)
                    {
                        ARApkViewModel apk2Device = val.Value as ARApkViewModel;
                        List<string> importApks = apk2Device.GetToDeviceTracks(_isAllToDevice, ref count);
                        if (toDeviceInfors.ContainsKey(MenuItemCategory.Apk))
                        {
                            toDeviceInfors[MenuItemCategory.Apk].ApkImportData = importApks;
                            InforTotalCount += count;
                        }
                    }
                    else if(val.Value is ARContactViewModel)
                    {
                        ARContactViewModel contact2Device = val.Value as ARContactViewModel;
                        List<HttpContactModel> toDeviceContant = contact2Device.GetToDeviceContent(_isAllToDevice);
                        if (toDeviceInfors.ContainsKey(MenuItemCategory.Contacts))
                        {
                            toDeviceInfors[MenuItemCategory.Contacts].ToDeviceContacts = toDeviceContant;
                            InforTotalCount += toDeviceContant.Count;
                        }
                    }
                    else if(val.Value is ARCalendarViewModel)
                    {
                        ARCalendarViewModel calendar2Device = val.Value as ARCalendarViewModel;
                        List<HttpCalendarEventModel> toDevicelendar = calendar2Device.GetToDeviceContent(_isAllToDevice);
                        if (toDeviceInfors.ContainsKey(MenuItemCategory.Calendar))
                        {
                            toDeviceInfors[MenuItemCategory.Calendar].ToDeviceCalendars = toDevicelendar;
                            InforTotalCount += toDevicelendar.Count;
                        }
                    }
                    else if(val.Value is ARMessageViewModel)
                    {
                        ARMessageViewModel message2Device = val.Value as ARMessageViewModel;
                        List<HttpThreadsEntity> toDeviceMessgae = message2Device.GetToDeviceContent(_isAllToDevice);
                        // Messages are counted per SMS, not per thread. Two threads holding 3 and
                        // 5 messages add 8, and a thread with a null smsList adds nothing.
                        if (toDeviceInfors.ContainsKey(MenuItemCategory.Message))
                        {
                            toDeviceInfors[MenuItemCategory.Message].ToDeviceChats = toDeviceMessgae;
                            if (toDeviceMessgae != null)
                            {
                                for (int i = 0; i < toDeviceMessgae.Count(); i++)
                                {
                                    if (toDeviceMessgae[i].smsList != null)
                                    {
                                        InforTotalCount += toDeviceMessgae[i].smsList.Count;
                                    }
                                }
                            }
                        }
                    }
                    else if(val.Value is ARCallLogsViewModel)
                    {
                        ARCallLogsViewModel callLogs2Device = val.Value as ARCallLogsViewModel;
                        List<HttpCallLogModel> toDeviceCallLogs = callLogs2Device.GetToDeviceContent(_isAllToDevice);
                        if (toDeviceInfors.ContainsKey(MenuItemCategory.CallHistory))
                        {
                            toDeviceInfors[MenuItemCategory.CallHistory].ToDeviceCallLogs = toDeviceCallLogs;
                            InforTotalCount += toDeviceCallLogs.Count;
                        }
                    }
                    else if(val.Value is ARAppViewModel)
                    {
                        ARAppViewModel app2Device = val.Value as ARAppViewModel;
                        List<string> toDeviceApps = app2Device.GetToDeviceApp(_isAllToDevice, ref count);
                        if (toDeviceInfors.ContainsKey(MenuItemCategory.Apps))
                        {
                            toDeviceInfors[MenuItemCategory.Apps].ToDeviceApps = toDeviceApps;
                            InforTotalCount += count;
                        }
                    }
                    // Carries this category's end point forward as the base for the next one. For
                    // example, if the first of two categories reached 50, the second category's
                    // own 40 percent is shown as 20 + 50 = 70.
                    exportAverageProgress = exportProgressValue;
                    if (currentDetailInfo != null)
                    {
                        currentDetailInfo.TransferFileInfoEvent -= new DetailManagerBase.TransferFileInfoHandler(OnTransferFileInfoEvent);
                        currentDetailInfo.TransferProgressEvent -= new DetailManagerBase.TransferProgressHandler(OnTransferProgressEvent);
                        currentDetailInfo.RecoveryInitStatus();
                    }
                }
            }
            // Once gathering is done, the bar is shown full and the wait animation restarts until
            // the write phase reports real progress.
            if (exportItemCount > 0)
            {
                exportAverageProgress = 100;
                TransferProgress = _probarWidth;
                if (CloneSingleSyncProgressEvent != null)
                {
                    CloneSingleSyncProgressEvent(TransferProgress);
                }
                OnProgressWaitAnimation();
            }
            LogMessager.WriteInfo("ParseAndroidToDeviceData method. parse end.");
            return result;
        }
        
        #region progress event

        /// <summary>
        /// Wraps a file name reported during gathering in the preparing message, then forwards it
        /// to the view.
        /// </summary>
        private void OnTransferFileInfoEvent(string fileInfo)
        {
            CurrTranferFile = string.Format(LanguageResManager.GetResourceValue("Android_MSG_COM_Prepare"), fileInfo);
            if (CloneSyncFileNameChangedEvent != null)
            {
                CloneSyncFileNameChangedEvent(CurrTranferFile);
            }
        }

        /// <summary>
        /// Converts one category's own 0 to 100 progress into overall parse progress. With
        /// exportItemCount 2 and exportAverageProgress 0, progress 50 gives 25 percent and a width
        /// of 360 * 25 / 100 = 90. A value that would move backwards or pass 100 is ignored, and
        /// the last accepted value is kept.
        /// </summary>
        private void OnTransferProgressEvent(double progress)
        {
            // exportItemCount is at least 1 whenever this handler is attached, because the handler
            // is attached only inside a loop over the same dictionary that was counted.
            double _currProgress = progress / exportItemCount;
            _currProgress = Math.Round(_currProgress, 4);
            double _addPro = 0;
            if (exportAverageProgress == 0)
            {
                _addPro = _currProgress;
            }
            else if (exportAverageProgress > 0)
            {
                _addPro = _currProgress + exportAverageProgress;
            }
            if (_addPro >= exportProgressValue && _addPro <= 100)
            {
                exportProgressValue = _addPro;
            }
            double _progressWidth = Math.Round(_probarWidth * exportProgressValue / 100, 2);
            // Any width above 1 ends the waiting animation, so the first real progress replaces
            // it.
            OnCloseProgressWaitAnimation(_progressWidth);
            if (_progressWidth >= _probarWidth)
            {
                TransferProgress = _probarWidth;
            }
            else
            {
                TransferProgress = _progressWidth;
            }
            if (CloneSingleSyncProgressEvent != null)
            {
                CloneSingleSyncProgressEvent(TransferProgress);
            }
        }
        #endregion
        
        /// <summary>
        /// Entry point. It resets the counters and runs both phases on a background thread named
        /// ToDeviceThread, then returns at once. The write phase starts yet another thread, so the
        /// caller learns of the end only through the completion events.
        /// </summary>
        public void StartProgress()
        {
            LogMessager.WriteInfo("StartProgress  Android to Android method.");
            Thread androidToDeviceThread = new Thread(() =>
            {
                SuccessCount = 0;
                TotalCount = 0;
                ParseAndroidToDeviceData();
                ImportTrackFile();
            })
            {
                Name = "ToDeviceThread"
            };
            androidToDeviceThread.Start();
        }

        /// <summary>
        /// After gathering, chooses one of three routes: the skip path, the write phase, or
        /// immediate completion when there is nothing to write.
        /// </summary>
        private void ImportTrackFile()
        {
            ResultDataManager.getInstence().ReleaseResultData();
            // On skip, each category records its selection as skipped and completion runs at once,
            // without a write phase.
            if (IsSkip)
            {               
                StatisticSkipItems();
                iProgress_FileProgressCompleteEvent();
                return;
            }
            // Must run before ToInformationDevice, because InformationAddProgress divides by
            // recoveryItemCount. Reaching the write phase needs InforTotalCount > 0, which
            // guarantees at least one section.
            ComputeSectionPorgressLength();
            if (InforTotalCount > 0)
            {
                ToInformationDevice();
            }
            else
            {
                iProgress_FileProgressCompleteEvent();
            }
        }

        /// <summary>
        /// Counts the progress sections: one for a non-empty systemImportDatas and one for any
        /// items to write. With both present, each section spans 50 percent of the bar.
        /// </summary>
        private void ComputeSectionPorgressLength()
        {
            if (systemImportDatas != null && systemImportDatas.Count > 0)
            {
                recoveryItemCount += 1;
            }
            if (InforTotalCount > 0)
            {
                recoveryItemCount += 1;
            }
        }

        /// <summary>
        /// Lets each media or file view model record its selection as skipped. Contacts, calendars,
        /// messages, call logs and apps are not handled here; they are recorded by WriteSkipItem in
        /// ToInformationDevice. Ringtone and document view models are checked here, although the
        /// gathering loop has no branch for them.
        /// </summary>
        private void StatisticSkipItems()
        {
            foreach(var val in _toDeviceDictionary)
            {
                if (val.Value is ARVideoViewModel)
                {
                    ARVideoViewModel videoViewModel2Device = val.Value as ARVideoViewModel;
                    videoViewModel2Device.GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (val.Value is ARMusicViewModel)
                {
                    ARMusicViewModel musicViewModel2Device = val.Value as ARMusicViewModel;
                    musicViewModel2Device.GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (val.Value is ARRingtoneViewModel)
                {
                    ARRingtoneViewModel musicViewModel2Device = val.Value as ARRingtoneViewModel;
                    musicViewModel2Device.GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (val.Value is ARPhotosViewModel)
                {
                    ARPhotosViewModel photo2Device = val.Value as ARPhotosViewModel;
                    photo2Device.GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (val.Value is ARiBookViewModel)
                {
                    ARiBookViewModel iBook2Device = val.Value as ARiBookViewModel;
                    iBook2Device.GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (val.Value is ARCompressViewModel)
                {
                    ARCompressViewModel compress2Device = val.Value as ARCompressViewModel;
                    compress2Device.GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (val.Value is ARApkViewModel)
                {
                    ARApkViewModel apk2Device = val.Value as ARApkViewModel;
                    apk2Device.GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (val.Value is ARDocumentViewModel)
                {
                    ARDocumentViewModel doc2Device = val.Value as ARDocumentViewModel;
                    doc2Device.GetToDeviceSkipTracks(_isAllToDevice);
                }
            }
        }

        /// <summary>
        /// Write phase on a thread named StartInformationThread. It writes each cached category to
        /// the target through its view model, counts successes from ImportResultEvent, then
        /// finalises the totals and calls TransferComplete.
        /// </summary>
        private void ToInformationDevice()
        {
            LogMessager.WriteInfo("ToInformationDevice method.");
            Thread androidInfoThread = new Thread(() =>
            {
                // Visits every entry in toDeviceInfors, including entries the parse loop gave no
                // data.
                foreach (var item in toDeviceInfors)
                {
                    string type = item.Key.ToString();
                    // While skipping, an entry that has a view model records a skip and is not
                    // written. The loop still visits every remaining entry.
                    if (IsSkip && item.Value.TargetInformationVM != null)
                    {
                        item.Value.TargetInformationVM.WriteSkipItem();
                        continue;
                    }
                    CheckSuspendThread();
                    InformationCacheModel cache = item.Value;
                    currentDetailInfo = cache.TargetInformationVM;
                    // Handlers are attached before each write and removed after it, so a result
                    // counts only while its view model is the current one.
                    currentDetailInfo.TransferFileInfoEvent += new DetailManagerBase.TransferFileInfoHandler(importDataEvent);
                    currentDetailInfo.ImportResultEvent += new DetailManagerBase.ImportResultHandler(ad_SingleTransferResultEvent);
                    // The title names the menu item currently being written, and it changes with
                    // each category.
                    TransferMsg = string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), currentDetailInfo.menuItemModel.MenuItemName);
                    if (cache.TargetInformationVM is ARContactViewModel)
                    {
                        LogMessager.WriteInfo("android contact to device 1.");
                        ARContactViewModel contact2Device = cache.TargetInformationVM as ARContactViewModel;
                        if (contact2Device != null)
                        {
                            contact2Device.AndroidDataToAndroidDevice(cache.ToDeviceContacts);
                        }
                        LogMessager.WriteInfo("android contact to device 2.");
                    }
                    else if (cache.TargetInformationVM is ARCalendarViewModel)
                    {
                        LogMessager.WriteInfo("android calendar to device 1.");
                        ARCalendarViewModel calendar2Device = cache.TargetInformationVM as ARCalendarViewModel;
                        if (calendar2Device != null)
                        {
                            calendar2Device.AndroidDataToAndroidDevice(cache.ToDeviceCalendars);
                        }
                        LogMessager.WriteInfo("android calendar to device 2.");
                    }
                    else if (cache.TargetInformationVM is ARCallLogsViewModel)
                    {
                        LogMessager.WriteInfo("android ARCallLogsViewModel to device 1.");
                        (cache.TargetInformationVM as ARCallLogsViewModel).AndroidDataToAndroidDevice(cache.ToDeviceCallLogs);
                        LogMessager.WriteInfo("android ARCallLogsViewModel to device 2.");
                    }
                    else if (cache.TargetInformationVM is ARMessageViewModel)
                    {
                        // Remembered so that TransferComplete requests the default SMS app once
                        // all categories are done.
                        isTransferMessage = true;
                        LogMessager.WriteInfo("android ARMessageViewModel to device 1.");
                        (cache.TargetInformationVM as ARMessageViewModel).AndroidDataToAndroidDevice(cache.ToDeviceChats);
                        LogMessager.WriteInfo("android ARMessageViewModel to device 2.");
                    }
                    else if (cache.TargetInformationVM is ARVideoViewModel)
                    {
                        LogMessager.WriteInfo("android ARVideoViewModel to device 1.");
                        (cache.TargetInformationVM as ARVideoViewModel).AndroidDataToAndroidDevice(cache.VideoImportData);
                        LogMessager.WriteInfo("android ARVideoViewModel to device 2.");
                    }
                    else if (cache.TargetInformationVM is ARPhotosViewModel)
                    {
                        LogMessager.WriteInfo("android ARPhotosViewModel to device 1.");
                        (cache.TargetInformationVM as ARPhotosViewModel).AndroidDataToAndroidDevice(cache.AlbumPhotoList);
                        LogMessager.WriteInfo("android ARPhotosViewModel to device 2.");
                    }
                    else if (cache.TargetInformationVM is ARMusicViewModel)
                    {
                        LogMessager.WriteInfo("android ARMusicViewModel to device 1.");
                        (cache.TargetInformationVM as ARMusicViewModel).AndroidDataToAndroidDevice(cache.MusicImportData);
                        LogMessager.WriteInfo("android ARMusicViewModel to device 2.");
                    }
                    else if (cache.TargetInformationVM is ARAppViewModel)
                    {
                        LogMessager.WriteInfo("android ARAppViewModel to device 1.");
                        (cache.TargetInformationVM as ARAppViewModel).AndroidDataToAndroidDevice(cache.ToDeviceApps);
                        LogMessager.WriteInfo("android ARAppViewModel to device 2.");
                    }
                    else if(cache.TargetInformationVM is ARiBookViewModel)
                    {
                        LogMessager.WriteInfo("android ARiBookViewModel to device 1.");
                        (cache.TargetInformationVM as ARiBookViewModel).AndroidDataToAndroidDevice(cache.iBookImportData);
                        LogMessager.WriteInfo("android ARiBookViewModel to device 2.");
                    }
                    else if(cache.TargetInformationVM is ARCompressViewModel)
                    {
                        LogMessager.WriteInfo("android ARCompressViewModel to device 1.");
                        (cache.TargetInformationVM as ARCompressViewModel).AndroidDataToAndroidDevice(cache.CompressImportData);
                        LogMessager.WriteInfo("android ARCompressViewModel to device 2.");
                    }else if(cache.TargetInformationVM is ARApkViewModel)
                    {
                        LogMessager.WriteInfo("android ARApkViewModel to device 1.");
                        (cache.TargetInformationVM as ARApkViewModel).AndroidDataToAndroidDevice(cache.ApkImportData);
                        LogMessager.WriteInfo("android ARApkViewModel to device 2.");
                    }
                    
                    currentDetailInfo.TransferFileInfoEvent -= new DetailManagerBase.TransferFileInfoHandler(importDataEvent);
                    currentDetailInfo.ImportResultEvent -= new DetailManagerBase.ImportResultHandler(ad_SingleTransferResultEvent);
                    currentDetailInfo.RecoveryInitStatus();
                }
                // Freezes the reached percentage as the base, then forces the bar to 100 percent.
                AverageProgress = ProgressValue;
                // With no successes, the completed state appears half a second later.
                if (SuccessCount == 0)
                {
                    Thread.Sleep(500);
                }
                ProgressValue = 100;
                var _progressWidth = Math.Round(_probarWidth * ProgressValue / 100, 2);
                TransferProgress = _progressWidth;
                // The final total adds the write-phase items to TotalCount and stores the sum
                // back, so CloneAllProgressFinishedEvent gets the same total. For example,
                // TotalCount 0 with InforTotalCount 12 gives 12.
                int intT = (int)(TotalCount + InforTotalCount);
                LogMessager.WriteInfo(string.Format("Current successCount:{0},totalCount:{1}", SuccessCount, intT));
                TotalCount = intT;
                OnTransferCountEvent(SuccessCount, intT);
                TransferComplete();
            })
            {
                Name = "StartInformationThread"
            };
            androidInfoThread.Start();
        }

        #region import data event
        /// <summary>
        /// Forwards the view model's status text unchanged, unlike the parse phase, which wraps it
        /// in the preparing message.
        /// </summary>
        private void importDataEvent(string importTips)
        {
            CurrTranferFile = importTips;
            if (CloneSyncFileNameChangedEvent != null)
            {
                CloneSyncFileNameChangedEvent(CurrTranferFile);
            }
        }

        /// <summary>
        /// Result handler for one write. A success adds its count to SuccessCount, and every
        /// result, success or failure, advances InforAddCount by one before the bar is redrawn.
        /// </summary>
        private void ad_SingleTransferResultEvent(bool isSucess, int count)
        {
            if (isSucess)
            {
                SuccessCount += count;
            }
            InforAddCount += 1;
            InformationAddProgress();
        }

        /// <summary>
        /// Converts result events into overall percent. InforAddCount 3, InforTotalCount 12 and
        /// recoveryItemCount 1 give round(0.25, 4) * 100 / 1 = 25 percent and a width of 90. With
        /// recoveryItemCount 2, the same events give 12.5 percent and a width of 45.
        /// </summary>
        private void InformationAddProgress()
        {
            double _currProgress = Math.Round(InforAddCount / InforTotalCount, 4) * 100 / recoveryItemCount;
            _currProgress = Math.Round(_currProgress, 4);
            double _addPro = 0;
            if (AverageProgress == 0)
            {
                _addPro = _currProgress;
            }
            else if (AverageProgress > 0)
            {
                _addPro = _currProgress + AverageProgress;
            }
            // Rejects backward moves and values above 100, and keeps the last accepted percent.
            if (_addPro >= ProgressValue && _addPro <= 100)
            {
                ProgressValue = _addPro;
            }
            double _progressWidth = Math.Round(_probarWidth * ProgressValue / 100, 2);
            OnCloseProgressWaitAnimation(_progressWidth);
            if (_progressWidth >= _probarWidth)
            {
                TransferProgress = _probarWidth;
            }
            else
            {
                TransferProgress = _progressWidth;
            }
            if (CloneSingleSyncProgressEvent != null)
            {
                CloneSingleSyncProgressEvent(TransferProgress);
            }
        }
        #endregion
        
        /// <summary>
        /// Completion path used when there was nothing to write or the transfer was skipped. It
        /// fills the bar, reports the summary and calls TransferComplete.
        /// </summary>
        private void iProgress_FileProgressCompleteEvent()
        {
            // Adds the current bar width to _probarCacheWidth and freezes ProgressValue as the
            // base before forcing 100 percent.
            _probarCacheWidth += TransferProgress;
            AverageProgress = ProgressValue;

            foreach (var val in _toDeviceDictionary)
            {
                if (IsSkip)
                {
                    break;
                }
            }
            // With no successes, the completed state appears one second later.
            if (SuccessCount == 0)
            {
                Thread.Sleep(1000);
            }
            ProgressValue = 100;
            var _progressWidth = Math.Round(_probarWidth * ProgressValue / 100, 2);
            TransferProgress = _progressWidth;
            if (CloneSingleSyncProgressEvent != null)
            {
                CloneSingleSyncProgressEvent(TransferProgress);
            }
            // The summary total is TotalCount plus InforTotalCount, but unlike ToInformationDevice
            // this path does not store the sum back into TotalCount.
            int intT = (int)(TotalCount + InforTotalCount);
            LogMessager.WriteInfo(string.Format("Current successCount:{0},totalCount:{1}", SuccessCount, intT));
            OnTransferCountEvent(SuccessCount, intT);
            TransferComplete();
        }

        /// <summary>
        /// Passes the counts to the completion title with CommandType.None.
        /// </summary>
        private void OnTransferCountEvent(int success, int transferCount)
        {
            CompleteTitleControl.CreateNewTransferCompleteTitle(success, transferCount, CommandType.None);
        }

        /// <summary>
        /// Switches the view to its finished state and tears down the run. It runs on a worker
        /// thread; the result links and the animation stop are marshalled through the dispatcher.
        /// The selection and caches are cleared here, so calling StartProgress again on this
        /// instance gathers nothing.
        /// </summary>
        private void TransferComplete()
        {
            IsTransferComplete = true;
            TransferProgress = _probarWidth;
            if (CloneSingleSyncProgressEvent != null)
            {
                CloneSingleSyncProgressEvent(TransferProgress);
            }
            TransferCompleteVisual = Visibility.Visible;
            TransferInfoVisual = Visibility.Collapsed;
            TransferCompleteImgVisual = Visibility.Visible;
            TransferImgVisual = Visibility.Hidden;
            CreateExportViewFiles();
            StopTransferAnimation();
            ProgramCaches programCaches = ProgramCaches.getInstence();
            // Clears the shared air-sync flag and marks the shared transfer as complete.
            if (programCaches.IsAirSyncing)
            {
                programCaches.IsAirSyncing = false;
            }
            if (!programCaches.IsTransferComplete)
            {
                programCaches.IsTransferComplete = true;
            }
            if (toDeviceInfors != null)
            {
                toDeviceInfors.Clear();
            }
            if (systemImportDatas != null)
            {
                systemImportDatas.Clear();
            }
            if (_toDeviceDictionary != null)
            {
                _toDeviceDictionary.Clear();
            }
            if (ToDeviceCompletedEvent != null)
            {
                ToDeviceCompletedEvent();
            }
            if (CloneAllProgressFinishedEvent != null)
            {
                CloneAllProgressFinishedEvent(SuccessCount, TotalCount);
            }
            // Removes the files left in the Temp folder under the export path.
            string tempPath = Path.Combine(exportTempPath, "Temp");
            if (!string.IsNullOrEmpty(tempPath) && Directory.Exists(tempPath))
            {
                ToolsHelperView.DeleteFolderFiles(tempPath);
            }
            GC.Collect();
            // After a message transfer, the target is asked to set its default SMS app. This
            // happens last, after the completion events and the cleanup.
            if (targetAndroidDevice != null && isTransferMessage)
            {
                SetAndroidSMSDefaultAppManager managerT = new SetAndroidSMSDefaultAppManager(targetAndroidDevice);
                managerT.SetSMSApp();
            }
        }

        /// <summary>
        /// Builds the links shown under the completion title, on the UI thread. If any item was
        /// skipped or failed, it shows two link buttons separated by a "|" button: one returns to
        /// the previous view and one opens the result window. Otherwise it shows the completion
        /// sentence followed by a back button.
        /// </summary>
        private void CreateExportViewFiles()
        {
            // Without a running application, nothing is built and ViewFileTextBlock stays as it
            // was.
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.FontSize = 13;
                ResultDataManager manager = ResultDataManager.getInstence();
                // The counts come from the shared ResultDataManager that the view models fill
                // during the write.
                if (manager.SkipCount > 0 || manager.FailedCount > 0)
                {
                    FontButtonControl button = UITools.CreateReviewBtn("BackViewBtnStyle");
                    button.ButtonText = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");
                    button.Margin = new Thickness(0,0,0,-3);
                    button.Command = new RelayCommand(parms => OnBackViewCommand());
                    ViewFileTextBlock.Inlines.Add(button);
                    FontButtonControl button1 = UITools.CreateReviewBtn("BackViewBtnStyle");
                    button1.ButtonText = "|";
                    button1.Margin = new Thickness(10,0,10,-3);
                    ViewFileTextBlock.Inlines.Add(button1);
                    FontButtonControl button2 = UITools.CreateReviewBtn("BackViewBtnStyle");
                    button2.ButtonText = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                    button2.Margin = new Thickness(0, 0, 0, -3);
                    button2.Command = new RelayCommand(parms => OnResultWindowCommand());
                    ViewFileTextBlock.Inlines.Add(button2);
                    return;
                }
                string content = LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");
                // An empty resource leaves the empty TextBlock created above in place.
                if (string.IsNullOrEmpty(content))
                {
                    return;
                }
                ViewFileTextBlock = new TextBlock();
                ViewFileTextBlock.FontSize = 13;
                // The resource text is split on the XXXX marker and only the part before it is
                // shown, followed by the back button. Text without the marker appears whole.
                string[] arrStr = content.Split(new String[] { "XXXX" }, StringSplitOptions.None);
                Run run1 = new Run();
                run1.Text = arrStr[0];
                run1.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                ViewFileTextBlock.Inlines.Add(run1);
                FontButtonControl button3 = UITools.CreateReviewBtn("BackViewBtnStyle");
                button3.Margin = new Thickness(0, 0, 0, -3);
                button3.Command = new RelayCommand(parms => OnBackViewCommand());
                ViewFileTextBlock.Inlines.Add(button3);
            }));
        }

        /// <summary>
        /// Leaves the finished transfer. It checks sharing, lets the owner close this view, resets
        /// the run flags, turns the search control back on and leaves the language menu disabled.
        /// </summary>
        public void OnBackViewCommand()
        {
            ShareHelper.GetInstence().CheckIsShare();
            if (ClosetoDeviceViewEvent != null)
            {
                ClosetoDeviceViewEvent(this);
            }
            CleanCaches();
            ProgramCaches programCaches = ProgramCaches.getInstence();
            programCaches.MainWindowVM.SetSearchControlVisibility(true);
            programCaches.MainWindowVM.LanguageMenuEnabled = false;
        }

        private void OnResultWindowCommand()
        {
            ToolsHelperView.OpenResultWindow();
        }

        /// <summary>
        /// Resets the completion flags and drops the reference to the current detail view model
        /// before forcing a collection.
        /// </summary>
        public void CleanCaches()
        {
            IsTransferComplete = false;
            IsLimitWinOcurd = false;
            currentDetailInfo = null;
            GC.Collect();
        }

        /// <summary>
        /// Marshals to the UI thread to show the bar full and start the control's wait animation.
        /// With no control, nothing changes.
        /// </summary>
        private void OnProgressWaitAnimation()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (ExprotControl != null)
                {
                    TransferProgress = _probarWidth;
                    if (CloneSingleSyncProgressEvent != null)
                    {
                        CloneSingleSyncProgressEvent(TransferProgress);
                    }
                    if (ExprotControl is AndroidTransferExportControl)
                    {
                        (ExprotControl as AndroidTransferExportControl).StartWaitAnimation();
                    }
                    else if (ExprotControl is TransferingControl)
                    {
                        (ExprotControl as TransferingControl).StartWaitAnimation();
                    }
                }
            }));
        }

        /// <summary>
        /// Stops the wait animation when the reported width is above 1 and an animation is running.
        /// A width of 0 or 1 leaves it running.
        /// </summary>
        private void OnCloseProgressWaitAnimation(double width)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (ExprotControl is AndroidTransferExportControl)
                {
                    AndroidTransferExportControl control = ExprotControl as AndroidTransferExportControl;
                    if (width > 1 && control.IsAnimation)
                    {
                        control.StopWaitAnimation();
                    }
                }
                else if (ExprotControl is TransferingControl)
                {
                    TransferingControl control = ExprotControl as TransferingControl;
                    if (width > 1 && control.IsAnimation)
                    {
                        control.StopWaitAnimation();
                    }
                }
            }));
        }

        /// <summary>
        /// Final animation stop at completion. The export control uses StopAnimationContorl and the
        /// transferring control uses StopWaitAnimation.
        /// </summary>
        private void StopTransferAnimation()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (ExprotControl is AndroidTransferExportControl)
                {
                    AndroidTransferExportControl control = ExprotControl as AndroidTransferExportControl;
                    if (control != null)
                    {
                        control.StopAnimationContorl();
                    }
                }
                else if (ExprotControl is TransferingControl)
                {
                    (ExprotControl as TransferingControl).StopWaitAnimation();
                }
            }));
        }
    }
}
