/*
 * Moves content chosen on an iOS device to an Android device and reports the progress to the UI.
 * StartProgress starts a worker thread that runs ParseAndroidToDeviceData, which asks each
 * selected source view model for its items and stores them in the matching toDeviceInfors entry
 * while adding to InforTotalCount. ImportTrackFile then either records skipped items and finishes,
 * or starts a second thread, ToInformationDevice, which passes each entry's data to its Android
 * target view model. Progress is shared through percentage fields that are scaled onto the bar
 * width and raised through CloneSingleSyncProgressEvent. UI objects are changed through
 * Application.Current.Dispatcher. TransferComplete shows the result, clears the collected data and
 * deletes temporary files.
 */
using AdHttpCommLibrary.Model;
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl.MergeClone;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.ContentToDevice;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using CommonModelLibrary.Model;
using SyncLibrary;
using SyncLibrary.Converter.ConvertTools;
using SyncLibrary.IPodDevice.FileSystems;
using ToolsHelper;
using ToolsHelper.GoogleTracing;
using ToolsHelper.PhotoTool;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AndroidTransfer.ViewModel.AndroidViewModel
{
    public class IOSToAndroidTransferViewModel : ImportViewModelBase
    {
        /// <summary>
        /// Receives a bar width between 0 and _probarWidth, not a percentage; every raise in this
        /// class passes TransferProgress.
        /// </summary>
        public delegate void CloneSingleSyncProgressHandler(double progressWidth);

        /// <summary>
        /// Receives display text that has already been formatted, either the phase message
        /// (TransferMsg) or the current file line (CurrTranferFile), not a bare file name.
        /// </summary>
        public delegate void CloneCurrentSyncFileNameChangedHandler(string syncFileName);

        public delegate void CloneSyncErrorHandler();

        /// <summary>
        /// Raised once by TransferComplete with SuccessCount and TotalCount, after the caches have
        /// been cleared and ToDeviceCompletedEvent has fired.
        /// </summary>
        public delegate void CloneAllProgressFinishedHandler(int exportCount, int totalCount);

        public delegate void ReadyCloneToDeviceHandler(double currCount, double totalCount);

        /// <summary>
        /// Raised by OnBackViewCommand with this instance so the listener can close the view that
        /// belongs to it.
        /// </summary>
        public delegate void ClosetoDeviceViewHandler(IOSToAndroidTransferViewModel toDeviceVM);

        public delegate void ToDeviceCompletedHandler();

        public bool _isCopyDBTransfering;

        /// <summary>
        /// Passed to every source view model's GetToDeviceContent, GetToDeviceTracks and
        /// GetToDeviceSkipTracks call. When true, TransferCount returns before it builds the
        /// completion text.
        /// </summary>
        private bool _isAllToDevice;

        /// <summary>
        /// Percentage already finished by earlier sections; InformationAddProgress adds the current
        /// section's share on top of it. It starts at 0 and is set to ProgressValue when a phase
        /// ends.
        /// </summary>
        public double AverageProgress;

        /// <summary>
        /// Number of progress sections, counted by ComputeSectionPorgressLength and used as the
        /// divisor in InformationAddProgress. With one section, each item's share of 100 percent is
        /// undivided.
        /// </summary>
        private double recoveryItemCount;

        /// <summary>
        /// Overall percentage (0 to 100) of the information phase. InformationAddProgress only
        /// raises it, and the completion paths set it to 100.
        /// </summary>
        public double ProgressValue;

        /// <summary>
        /// Keyed by target category. ParseAndroidToDeviceData only fills entries whose key already
        /// exists and never adds keys. ToInformationDevice sends each entry, and TransferComplete
        /// clears the dictionary.
        /// </summary>
        public Dictionary<MenuItemCategory, InformationCacheModel> toDeviceInfors = new Dictionary<MenuItemCategory, InformationCacheModel>();

        /// <summary>
        /// Percentage reached by the categories already prepared. It is set to exportProgressValue
        /// after each category, so the next category's progress is added on top of it.
        /// </summary>
        public double exportAverageProgress;

        /// <summary>
        /// Number of selected categories; OnTransferProgressEvent divides each category's progress
        /// by it so that all categories together fill 100 percent.
        /// </summary>
        private double exportItemCount;

        /// <summary>
        /// Highest prepare-phase percentage accepted so far; values that go down or pass 100 are
        /// ignored.
        /// </summary>
        public double exportProgressValue;

        public double convertAverageProgress;

        private double convertItemCount;

        public double convertProgressValue;

        /// <summary>
        /// Full bar width; a percentage p becomes a width of 360 * p / 100, so 50 percent gives
        /// 180.
        /// </summary>
        private double _probarWidth = 360.0;

        private double _probarMediaWidth;

        private double _probarInforWidth;

        private double _probarSystemInforWidth;

        /// <summary>
        /// Taken from RecoverySingle.ExportPath in the constructor; TransferComplete deletes the
        /// files in its Temp subfolder.
        /// </summary>
        private string exportTempPath = "";

        /// <summary>
        /// Extensions that CheckConvertFile takes out for conversion. The file's extension is
        /// lowercased before the compare, so ".MOV" matches as well.
        /// </summary>
        private string[] supportFile = new string[1]
        {
		".mov"
        };

        /// <summary>
        /// Adds up the TransferProgress seen at each call of iProgress_FileProgressCompleteEvent.
        /// </summary>
        private double _probarCacheWidth;

        /// <summary>
        /// Counts as a progress section in ComputeSectionPorgressLength when it holds entries;
        /// TransferComplete clears it.
        /// </summary>
        private List<string> systemImportDatas;

        /// <summary>
        /// Maps each selected source category to the view model that holds its items. The
        /// constructor stores the caller's dictionary itself, so clearing it in TransferComplete
        /// also empties the caller's instance.
        /// </summary>
        private Dictionary<MenuItemCategory, DetailManagerBase> _toDeviceDictionary;

        /// <summary>
        /// Control whose wait animation is started and stopped. Only AndroidTransferExportControl
        /// and TransferingControl are handled; any other type, or null, is ignored.
        /// </summary>
        public UserControl ExprotControl;

        private bool isPrepareInit;

        /// <summary>
        /// Number of items collected for the information phase. Zero makes ImportTrackFile finish
        /// at once without starting ToInformationDevice.
        /// </summary>
        private double _inforTotalCount;

        /// <summary>
        /// Number of ImportResultEvent callbacks received. It grows by one per callback whatever
        /// that callback's item count is, and it is the numerator in InformationAddProgress.
        /// </summary>
        private double _inforAddCount;

        /// <summary>
        /// Device that receives the data; ParseAndroidToDeviceData stops before collecting anything
        /// when it is null.
        /// </summary>
        private ARDeviceInfo targetAndroidDevice;

        private string targetBackupPath;

        private bool isProgressError;

        private BitmapSource _currentImgPath;

        private BitmapSource _targetImgPath;

        /// <summary>
        /// Formatted "converting" line set by ConvertFileNameEvent; ConvertProgressEvent adds a
        /// percentage to it.
        /// </summary>
        private string currentFileName;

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

        public BitmapSource CurrentImgPath
        {
            get
            {
                return _currentImgPath;
            }
            set
            {
                _currentImgPath = value;
                // Raises the change notice so the bound image in the view is updated.
                OnPropertyChanged("CurrentImgPath");
            }
        }

        public BitmapSource TargetImgPath
        {
            get
            {
                return _targetImgPath;
            }
            set
            {
                _targetImgPath = value;
                // The notice is raised on every set, including when the same image is assigned
                // again.
                OnPropertyChanged("TargetImgPath");
            }
        }

        public event CloneSingleSyncProgressHandler CloneSingleSyncProgressEvent;

        public event CloneCurrentSyncFileNameChangedHandler CloneSyncFileNameChangedEvent;

        public event CloneSyncErrorHandler CloneSyncErrorEvent;

        public event CloneAllProgressFinishedHandler CloneAllProgressFinishedEvent;

        public event ReadyCloneToDeviceHandler ReadyCloneToDeviceEvnet;

        public event ClosetoDeviceViewHandler ClosetoDeviceViewEvent;

        public event ToDeviceCompletedHandler ToDeviceCompletedEvent;

        /// <summary>
        /// Stores the two devices and the selection, reads the export folder and sets the global
        /// transfer type from the selection. It also sets the source device picture and calls
        /// ReleaseResultData on the shared ResultDataManager before any transfer starts.
        /// CreateExportViewFiles later reads that manager's SkipCount and FailedCount.
        /// </summary>
        public IOSToAndroidTransferViewModel(IPod sourceDevice, ARDeviceInfo targetDevice, Dictionary<MenuItemCategory, DetailManagerBase> toDeviceDictionary, bool allToDevice)
        {
            sourcePod = sourceDevice;
            targetAndroidDevice = targetDevice;
            _isAllToDevice = allToDevice;
            _toDeviceDictionary = toDeviceDictionary;
            RecoverySingle recoverySingle = RecoverySingle.CreateInstence();
            exportTempPath = recoverySingle.ExportPath;
            // Must run after _toDeviceDictionary is assigned, because the type code is derived
            // from it.
            CheckToDeviceTypes(_toDeviceDictionary);
            SetDeviceImage(sourcePod, isCurrentDevice: true);
            SetDeviceImage(null);
            ResultDataManager.getInstence().ReleaseResultData();
        }

        /// <summary>
        /// Chooses a picture resource by device type and wraps its URI in a BitmapImage. With
        /// isCurrentDevice true and a null device, nothing is set. With isCurrentDevice false, the
        /// device argument is ignored and TargetImgPath gets the IPodImg resource.
        /// </summary>
        public void SetDeviceImage(IPod _ipod, bool isCurrentDevice = true)
        {
            if (isCurrentDevice)
            {
                if (_ipod != null)
                {
                    switch (_ipod.DeviceInfo.DeviceType)
                    {
                        case DeviceTypeEnum.iPhone:
                            // Any Family value from 2021 to 2027 takes the IPHonexImg resource;
                            // every other iPhone takes IPHoneImg.
                            if ((long)_ipod.DeviceInfo.Family == 2021L || (long)_ipod.DeviceInfo.Family == 2023L || (long)_ipod.DeviceInfo.Family == 2024L || (long)_ipod.DeviceInfo.Family == 2022L || (long)_ipod.DeviceInfo.Family == 2025L || (long)_ipod.DeviceInfo.Family == 2026L || (long)_ipod.DeviceInfo.Family == 2027L)
                            {
                                CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHonexImg")));
                            }
                            else
                            {
                                CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHoneImg")));
                            }
                            break;
                        case DeviceTypeEnum.iPad:
                            CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPadImg")));
                            break;
                        // Any device type other than iPhone and iPad uses the IPodImg picture.
                        default:
                            CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPodImg")));
                            break;
                    }
                }
            }
            else
            {
                TargetImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPodImg")));
            }
        }

        /// <summary>
        /// Writes a code into ProgramCaches.TransferType. Null, empty and multi-category selections
        /// give 1, as do categories not listed below. A single audio category gives 2, a single
        /// photo category 3, and Videos alone 4. For example, only Videos gives 4, while Music and
        /// Photos together give 1.
        /// </summary>
        private void CheckToDeviceTypes(Dictionary<MenuItemCategory, DetailManagerBase> toDataDict)
        {
            ProgramCaches instence = ProgramCaches.getInstence();
            if ((toDataDict == null) || (toDataDict.Count == 0))
            {
                instence.TransferType = 1;
            }
            else if (toDataDict.Count > 1)
            {
                instence.TransferType = 1;
            }
            else
            {
                // First() is safe here because this branch is reached only when the dictionary
                // holds exactly one entry.
                switch (toDataDict.First().Key)
                {
                    case MenuItemCategory.Music:
                    case MenuItemCategory.RingTones:
                    case MenuItemCategory.AudioBooks:
                    case MenuItemCategory.Playlists:
                    case MenuItemCategory.VoiceMemos:
                        instence.TransferType = 2;
                        break;
                    case MenuItemCategory.Videos:
                        instence.TransferType = 4;
                        break;
                    case MenuItemCategory.Photos:
                    case MenuItemCategory.PhotoLibrary:
                    case MenuItemCategory.MyAlbums:
                        instence.TransferType = 3;
                        break;
                    default:
                        instence.TransferType = 1;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on ToDeviceThread and collects, for each selected category, the items to send into
        /// toDeviceInfors, adding their count to InforTotalCount. It returns false on every path,
        /// and StartProgress does not use the value.
        /// </summary>
        private bool ParseAndroidToDeviceData()
        {
            LogMessager.WriteInfo("ParseAndroidToDeviceData method. start parse content to device");
            bool result = false;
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
            string deviceName = targetAndroidDevice.DeviceName;
            TransferingTitle = string.Format(LanguageResManager.GetResourceValue("ToDevice_Message_Title"), deviceName);
            TransferMsg = LanguageResManager.GetResourceValue("iCloud_id_14");
            WarnTips = LanguageResManager.GetResourceValue("TransferDevice_Message_Caution");
            // The APK check runs only for USB connections; other connection types skip it.
            if (targetAndroidDevice.ConnectType == DeviceConnectEnum.USB)
            {
                ARDeviceManager.getInstence().CheckDeviceIsRunAPK(targetAndroidDevice.SerialNumber);
            }
            // Sets the bar to full width while the wait animation runs.
            // OnCloseProgressWaitAnimation stops the animation once a real width above 1 arrives.
            TransferProgress = _probarWidth;
            if (CloneSingleSyncProgressEvent != null)
            {
                CloneSingleSyncProgressEvent(TransferProgress);
            }
            OnProgressWaitAnimation();
            ProgramCaches instence = ProgramCaches.getInstence();
            // These main window controls stay disabled during the transfer; OnBackViewCommand
            // shows the search control again but leaves the language menu disabled.
            instence.MainWindowVM.IsSkinMenuEnabled = false;
            instence.MainWindowVM.IsPageBtnEnable = false;
            instence.MainWindowVM.SetSearchControlVisibility(false);
            instence.MainWindowVM.LanguageMenuEnabled = false;
            LogMessager.WriteInfo(TransferMsg);
            if (CloneSyncFileNameChangedEvent != null)
            {
                CloneSyncFileNameChangedEvent(TransferMsg);
            }
            // Set before the loop because OnTransferProgressEvent divides by it. With no
            // categories the loop does not run and the value stays 0.
            exportItemCount = _toDeviceDictionary.Count();
            foreach (KeyValuePair<MenuItemCategory, DetailManagerBase> item in _toDeviceDictionary)
            {
                currentPrepareVM = item.Value;
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Start, "1 Click to Android Start", item.Value.menuItemModel.ItemCategory.ToString());
                // Checked at the start of each category. Data already collected is kept, and
                // ImportTrackFile then takes its skip path.
                if (IsSkip)
                {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Start, "1 Click to Android", "Stop");
                    break;
                }
                CheckSuspendThread();
                currentDetailInfo = item.Value;
                // Source view model progress is shown while its GetToDevice call runs. Both
                // handlers are removed at the end of the iteration so they stay on no more than
                // one view model at a time.
                currentDetailInfo.TransferFileInfoEvent += OnTransferFileInfoEvent;
                currentDetailInfo.TransferProgressEvent += OnTransferProgressEvent;
                // totalCount is never changed and is written to TotalCount after every category,
                // so TotalCount leaves this method as 0. Item counts go into InforTotalCount,
                // which ToInformationDevice later adds to TotalCount.
                int totalCount = 0;
                int trackCount = 0;
                if (item.Value is IBookViewModel)
                {
                    // Book content is stored under the Document key and counted by the length of
                    // the returned list.
                    List<string> toDeviceContent = (item.Value as IBookViewModel).GetToDeviceContent(_isAllToDevice, ref trackCount);
                    if (toDeviceInfors.ContainsKey(MenuItemCategory.Document))
                    {
                        toDeviceInfors[MenuItemCategory.Document].iBookImportData = toDeviceContent;
                        InforTotalCount += toDeviceContent.Count;
                    }
                }
                else if (item.Value is MediaViewModel)
                {
                    // trackCount is filled by the source view model; the media branches below
                    // count with it rather than with the list length.
                    List<string> toDeviceTracks = (item.Value as MediaViewModel).GetToDeviceTracks(_isAllToDevice, ref trackCount);
                    // Music, AudioBooks and Podcasts tracks are added to the Music entry, so
                    // several categories can build up one list.
                    if (toDeviceInfors.ContainsKey(MenuItemCategory.Music) && (item.Key == MenuItemCategory.Music || item.Key == MenuItemCategory.AudioBooks || item.Key == MenuItemCategory.Podcasts))
                    {
                        InformationCacheModel musicInfo = toDeviceInfors[MenuItemCategory.Music];
                        if (musicInfo.MusicImportData == null)
                        {
                            musicInfo.MusicImportData = new List<string>();
                        }
                        musicInfo.MusicImportData.AddRange(toDeviceTracks);
                        InforTotalCount += trackCount;
                    }
                    else if (toDeviceInfors.ContainsKey(MenuItemCategory.Music) && item.Key == MenuItemCategory.iTunesU)
                    {
                        foreach (string trackPath in toDeviceTracks)
                        {
                            if (CheckImportFileType(Path.GetExtension(trackPath)) == ContentEnum.Video)
                            {
                                InformationCacheModel moviesInfo = toDeviceInfors.ContainsKey(MenuItemCategory.Movies) ? toDeviceInfors[MenuItemCategory.Movies] : null;
                                if (moviesInfo != null)
                                {
                                    if (moviesInfo.VideoImportData == null)
                                    {
                                        moviesInfo.VideoImportData = new List<string>();
                                    }
                                    moviesInfo.VideoImportData.Add(trackPath);
                                    InforTotalCount += 1.0;
                                }
                            }
                            else
                            {
                                InformationCacheModel musicInfo = toDeviceInfors[MenuItemCategory.Music];
                                if (musicInfo != null)
                                {
                                    if (musicInfo.MusicImportData == null)
                                    {
                                        musicInfo.MusicImportData = new List<string>();
                                    }
                                    musicInfo.MusicImportData.Add(trackPath);
                                    InforTotalCount += 1.0;
                                }
                            }
                        }
                    }
                    // This test is not chained to the Music branches with else, so it is checked
                    // for every media category; only the four video categories pass it.
                    if (toDeviceInfors.ContainsKey(MenuItemCategory.Movies) && (item.Key == MenuItemCategory.HomeVideo || item.Key == MenuItemCategory.TVShows || item.Key == MenuItemCategory.MusicVideos || item.Key == MenuItemCategory.Movies))
                    {
                        InformationCacheModel moviesInfo = toDeviceInfors[MenuItemCategory.Movies];
                        if (moviesInfo.VideoImportData == null)
                        {
                            moviesInfo.VideoImportData = new List<string>();
                        }
                        moviesInfo.VideoImportData.AddRange(toDeviceTracks);
                        InforTotalCount += trackCount;
                    }
                    if (toDeviceInfors.ContainsKey(MenuItemCategory.iBooks) && item.Key == MenuItemCategory.iBooks)
                    {
                        // The iBooks list replaces any earlier value instead of being added to it.
                        toDeviceInfors[MenuItemCategory.iBooks].iBookImportData = toDeviceTracks;
                        InforTotalCount += trackCount;
                    }
                }
                else if (item.Value is PhotosViewModel)
                {
                    // Gives album name mapped to file paths; trackCount is the total the source
                    // reports.
                    Dictionary<string, List<string>> toDeviceTracks2 = (item.Value as PhotosViewModel).GetToDeviceTracks(_isAllToDevice, ref trackCount);
                    // PhotoVideo albums are flattened into the Movies list and their album names
                    // are dropped.
                    if (item.Key == MenuItemCategory.PhotoVideo && toDeviceInfors.ContainsKey(MenuItemCategory.Movies))
                    {
                        InformationCacheModel moviesInfo = toDeviceInfors[MenuItemCategory.Movies];
                        if (moviesInfo.VideoImportData == null)
                        {
                            moviesInfo.VideoImportData = new List<string>();
                        }
                        foreach (KeyValuePair<string, List<string>> album in toDeviceTracks2)
                        {
                            moviesInfo.VideoImportData.AddRange(album.Value);
                        }
                        InforTotalCount += trackCount;
                    }
                    else if (item.Key != MenuItemCategory.PhotoVideo && toDeviceInfors.ContainsKey(MenuItemCategory.PhotoLibrary))
                    {
                        InformationCacheModel photoLibraryInfo = toDeviceInfors[MenuItemCategory.PhotoLibrary];
                        if (photoLibraryInfo.AlbumPhotoList == null)
                        {
                            photoLibraryInfo.AlbumPhotoList = new Dictionary<string, List<string>>();
                        }
                        foreach (KeyValuePair<string, List<string>> album in toDeviceTracks2)
                        {
                            // The converter comes from GetInstance and gets a fresh
                            // needConvertFileList for each album. CheckConvertFile has already
                            // removed those paths from album.Value, so the converted output is
                            // what puts them back.
                            iTunesConvertToAndroid instance = iTunesConvertToAndroid.GetInstance(true);
                            instance.needConvertFileList = CheckConvertFile(album.Value);
                            if (instance.needConvertFileList.Count > 0)
                            {
                                // Handlers are attached only while ConvertFile runs, so conversion
                                // names and percentages appear in CurrTranferFile during that
                                // call.
                                instance.ConvertFileNameEvent += ConvertFileNameEvent;
                                instance.ConvertProgressEvent += ConvertProgressEvent;
                                List<string> collection = instance.ConvertFile();
                                instance.ConvertFileNameEvent -= ConvertFileNameEvent;
                                instance.ConvertProgressEvent -= ConvertProgressEvent;
                                if (collection != null)
                                {
                                    // The .mov files were already taken out of album.Value by
                                    // CheckConvertFile. If ConvertFile returns null, those files
                                    // are missing from the album.
                                    album.Value.AddRange(collection);
                                }
                            }
                            // When an album name was already added by an earlier photo category,
                            // its files are appended to that album.
                            if (photoLibraryInfo.AlbumPhotoList.ContainsKey(album.Key))
                            {
                                photoLibraryInfo.AlbumPhotoList[album.Key].AddRange(album.Value);
                            }
                            else
                            {
                                photoLibraryInfo.AlbumPhotoList.Add(album.Key, album.Value);
                            }
                        }
                        // The count comes from trackCount, whatever the conversion produced.
                        InforTotalCount += trackCount;
                    }
                }
                else if (item.Value is ContactViewModel)
                {
                    // Each information category stores its records in its own entry and counts
                    // them by list length.
                    List<HttpContactModel> contacts = (item.Value as ContactViewModel).GetToDeviceContent(_isAllToDevice);
                    if (toDeviceInfors.ContainsKey(MenuItemCategory.Contacts))
                    {
                        toDeviceInfors[MenuItemCategory.Contacts].ToDeviceContacts = contacts;
                        InforTotalCount += contacts.Count;
                    }
                }
                else if (item.Value is CalendarViewModel)
                {
                    List<HttpCalendarEventModel> calendarEvents = (item.Value as CalendarViewModel).GetToDeviceContent(_isAllToDevice);
                    if (toDeviceInfors.ContainsKey(MenuItemCategory.Calendar))
                    {
                        toDeviceInfors[MenuItemCategory.Calendar].ToDeviceCalendars = calendarEvents;
                        InforTotalCount += calendarEvents.Count;
                    }
                }
                else if (item.Value is MessageViewModel)
                {
                    // A message entry is counted by its individual messages, not by its threads.
                    // For example, two threads with 3 and 5 messages add 8.
                    List<HttpThreadsEntity> chats = (item.Value as MessageViewModel).GetToDeviceContent(_isAllToDevice);
                    if (chats != null && toDeviceInfors.ContainsKey(MenuItemCategory.Message))
                    {
                        toDeviceInfors[MenuItemCategory.Message].ToDeviceChats = chats;
                        for (int i = 0; i < chats.Count(); i++)
                        {
                            InforTotalCount += chats[i].smsList.Count();
                        }
                    }
                }
                else if (item.Value is CallHistoryViewModel)
                {
                    List<HttpCallLogModel> callLogs = (item.Value as CallHistoryViewModel).GetToDeviceContent(_isAllToDevice);
                    if (toDeviceInfors.ContainsKey(MenuItemCategory.CallHistory))
                    {
                        toDeviceInfors[MenuItemCategory.CallHistory].ToDeviceCallLogs = callLogs;
                        InforTotalCount += callLogs.Count;
                    }
                }
                TotalCount = totalCount;
                // The percentage reached so far becomes the base for the next category's progress.
                exportAverageProgress = exportProgressValue;
                currentDetailInfo.TransferFileInfoEvent -= OnTransferFileInfoEvent;
                currentDetailInfo.TransferProgressEvent -= OnTransferProgressEvent;
            }
            // When any category was prepared, the bar is set full and the wait animation restarts
            // before the sending phase.
            if (exportItemCount > 0.0)
            {
                exportAverageProgress = 100.0;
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

        /// <summary>
        /// Adds the conversion percentage to the current file line using the "00.00" format, so 7.5
        /// shows as "07.50%". Updates are ignored until ConvertFileNameEvent has set a name.
        /// </summary>
        private void ConvertProgressEvent(double progress)
        {
            if (!string.IsNullOrEmpty(currentFileName))
            {
                CurrTranferFile = currentFileName + " (" + progress.ToString("00.00") + "%)";
            }
        }

        /// <summary>
        /// Wraps the file name in the ImportSync_id_13 resource text and shows it at once;
        /// ConvertProgressEvent reuses it for the percentage.
        /// </summary>
        private void ConvertFileNameEvent(string fileName)
        {
            currentFileName = string.Format(LanguageResManager.GetResourceValue("ImportSync_id_13"), fileName);
            CurrTranferFile = currentFileName;
        }

        /// <summary>
        /// Moves every existing file whose extension is in supportFile out of the given list and
        /// into the returned list, so it changes the caller's list. Missing files stay where they
        /// are. A null list gives an empty result.
        /// </summary>
        private List<string> CheckConvertFile(List<string> files)
        {
            List<string> convertFiles = new List<string>();
            if (files != null)
            {
                for (int i = 0; i < files.Count; i++)
                {
                    if (File.Exists(files[i]))
                    {
                        string extension = Path.GetExtension(files[i]);
                        if (supportFile.FirstOrDefault((string p) => p == extension?.ToLower()) != null)
                        {
                            convertFiles.Add(files[i]);
                            files.RemoveAt(i);
                            // Steps back after RemoveAt so the element that moved into this slot
                            // is checked as well.
                            i--;
                        }
                    }
                }
            }
            return convertFiles;
        }

        /// <summary>
        /// Wraps the source's file text in the Android_MSG_COM_Prepare resource text and passes it
        /// on to listeners.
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
        /// Turns a category's progress (0 to 100) into an overall percentage. The progress is
        /// divided by the number of categories and added to exportAverageProgress. For example,
        /// with 3 categories, a base of 33.3333 and progress 50, the share is 16.6667, the total is
        /// 50.0 and the bar width is 180.
        /// </summary>
        private void OnTransferProgressEvent(double progress)
        {
            double share = progress / exportItemCount;
            share = Math.Round(share, 4);
            double totalProgress = 0.0;
            if (exportAverageProgress == 0.0)
            {
                totalProgress = share;
            }
            else if (exportAverageProgress > 0.0)
            {
                totalProgress = share + exportAverageProgress;
            }
            // Accepts the new total only if it does not go backward and does not pass 100, so the
            // bar never shrinks.
            if (totalProgress >= exportProgressValue && totalProgress <= 100.0)
            {
                exportProgressValue = totalProgress;
            }
            double barValue = Math.Round(_probarWidth * exportProgressValue / 100.0, 2);
            // The wait animation stops once the width is above 1.
            OnCloseProgressWaitAnimation(barValue);
            if (barValue >= _probarWidth)
            {
                TransferProgress = _probarWidth;
            }
            else
            {
                TransferProgress = barValue;
            }
            if (CloneSingleSyncProgressEvent != null)
            {
                CloneSingleSyncProgressEvent(TransferProgress);
            }
        }

        /// <summary>
        /// Returns right away. The work runs on a new thread named ToDeviceThread that resets the
        /// counts, collects the data and then starts sending; the result is reported through the
        /// events.
        /// </summary>
        public void StartProgress()
        {
            LogMessager.WriteInfo("StartProgress method.");
            Thread thread = new Thread((ThreadStart)delegate
            {
                SuccessCount = 0;
                TotalCount = 0;
                ParseAndroidToDeviceData();
                ImportTrackFile();
            });
            thread.Name = "ToDeviceThread";
            thread.Start();
        }

        /// <summary>
        /// With IsSkip set, it records skipped items and finishes. Otherwise it counts the progress
        /// sections and either starts the sending thread or, with nothing counted, finishes
        /// directly.
        /// </summary>
        private void ImportTrackFile()
        {
            if (IsSkip)
            {
                ResultDataManager.getInstence().ReleaseResultData();
                StatisticSkipItems();
                iProgress_FileProgressCompleteEvent();
            }
            else
            {
                ComputeSectionPorgressLength();
                if (InforTotalCount > 0.0)
                {
                    ToInformationDevice();
                }
                else
                {
                    iProgress_FileProgressCompleteEvent();
                }
            }
        }

        /// <summary>
        /// Adds one section for system data and one for information data to the current value of
        /// recoveryItemCount; InformationAddProgress divides by the result.
        /// </summary>
        private void ComputeSectionPorgressLength()
        {
            if (systemImportDatas != null && systemImportDatas.Count > 0)
            {
                recoveryItemCount += 1.0;
            }
            if (InforTotalCount > 0.0)
            {
                recoveryItemCount += 1.0;
            }
        }

        /// <summary>
        /// Asks each selected view model of one of the listed Android types for its skipped tracks.
        /// View models of any other type are passed over.
        /// </summary>
        private void StatisticSkipItems()
        {
            foreach (KeyValuePair<MenuItemCategory, DetailManagerBase> item in _toDeviceDictionary)
            {
                if (item.Value is ARVideoViewModel)
                {
                    (item.Value as ARVideoViewModel).GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (item.Value is ARMusicViewModel)
                {
                    (item.Value as ARMusicViewModel).GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (item.Value is ARRingtoneViewModel)
                {
                    (item.Value as ARRingtoneViewModel).GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (item.Value is ARPhotosViewModel)
                {
                    (item.Value as ARPhotosViewModel).GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (item.Value is ARiBookViewModel)
                {
                    (item.Value as ARiBookViewModel).GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (item.Value is ARCompressViewModel)
                {
                    (item.Value as ARCompressViewModel).GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (item.Value is ARDocumentViewModel)
                {
                    (item.Value as ARDocumentViewModel).GetToDeviceSkipTracks(_isAllToDevice);
                }
                else if (item.Value is ARApkViewModel)
                {
                    (item.Value as ARApkViewModel).GetToDeviceSkipTracks(_isAllToDevice);
                }
            }
        }

        /// <summary>
        /// Starts a thread named StartInformationThread, so ImportTrackFile returns and
        /// ToDeviceThread ends while sending goes on. For each entry it attaches the progress
        /// handlers, passes the data to the target view model that matches its type, and detaches
        /// the handlers. It then sets 100 percent, reports the counts and completes.
        /// </summary>
        private void ToInformationDevice()
        {
            LogMessager.WriteInfo("ToInformationDevice method.");
            Thread thread = new Thread((ThreadStart)delegate
            {
                double barValue = 0.0;
                foreach (KeyValuePair<MenuItemCategory, InformationCacheModel> item in toDeviceInfors)
                {
                    item.Key.ToString();
                    if (IsSkip)
                    {
                        break;
                    }
                    CheckSuspendThread();
                    InformationCacheModel value = item.Value;
                    // Each entry must have TargetInformationVM set, because the handlers are
                    // attached to it right away.
                    currentDetailInfo = value.TargetInformationVM;
                    currentDetailInfo.TransferFileInfoEvent += importDataEvent;
                    currentDetailInfo.ImportResultEvent += ad_SingleTransferResultEvent;
                    TransferMsg = string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), currentDetailInfo.menuItemModel.MenuItemName);
                    // An entry whose view model matches none of these types still has its handlers
                    // attached and removed, but sends nothing.
                    if (value.TargetInformationVM is ARContactViewModel)
                    {
                        LogMessager.WriteInfo("android contact to device 1.");
                        (value.TargetInformationVM as ARContactViewModel)?.AndroidDataToAndroidDevice(value.ToDeviceContacts);
                        LogMessager.WriteInfo("android contact to device 2.");
                    }
                    else if (value.TargetInformationVM is ARCalendarViewModel)
                    {
                        LogMessager.WriteInfo("android calendar to device 1.");
                        (value.TargetInformationVM as ARCalendarViewModel)?.AndroidDataToAndroidDevice(value.ToDeviceCalendars);
                        LogMessager.WriteInfo("android calendar to device 2.");
                    }
                    else if (value.TargetInformationVM is ARCallLogsViewModel)
                    {
                        LogMessager.WriteInfo("android ARCallLogsViewModel to device 1.");
                        (value.TargetInformationVM as ARCallLogsViewModel).AndroidDataToAndroidDevice(value.ToDeviceCallLogs);
                        LogMessager.WriteInfo("android ARCallLogsViewModel to device 2.");
                    }
                    else if (value.TargetInformationVM is ARMessageViewModel)
                    {
                        LogMessager.WriteInfo("android ARMessageViewModel to device 1.");
                        (value.TargetInformationVM as ARMessageViewModel).AndroidDataToAndroidDevice(value.ToDeviceChats);
                        LogMessager.WriteInfo("android ARMessageViewModel to device 2.");
                    }
                    else if (value.TargetInformationVM is ARVideoViewModel)
                    {
                        LogMessager.WriteInfo("android ARVideoViewModel to device 1.");
                        (value.TargetInformationVM as ARVideoViewModel).AndroidDataToAndroidDevice(value.VideoImportData);
                        LogMessager.WriteInfo("android ARVideoViewModel to device 2.");
                    }
                    else if (value.TargetInformationVM is ARPhotosViewModel)
                    {
                        // HEIC photos are converted to JPG before sending, and the converted album
                        // dictionary replaces AlbumPhotoList on the entry.
                        LogMessager.WriteInfo("android ARPhotosViewModel to device 1.");
                        ARPhotosViewModel photosViewModel = value.TargetInformationVM as ARPhotosViewModel;
                        Dictionary<string, List<string>> convertedAlbums = new Dictionary<string, List<string>>();
                        foreach (KeyValuePair<string, List<string>> albumPhoto in value.AlbumPhotoList)
                        {
                            List<string> convertedFiles = CheckNeedConvertFile(albumPhoto.Value);
                            convertedAlbums.Add(albumPhoto.Key, convertedFiles);
                        }
                        value.AlbumPhotoList = convertedAlbums;
                        photosViewModel.AndroidDataToAndroidDevice(value.AlbumPhotoList);
                        LogMessager.WriteInfo("android ARPhotosViewModel to device 2.");
                    }
                    else if (value.TargetInformationVM is ARMusicViewModel)
                    {
                        LogMessager.WriteInfo("android ARMusicViewModel to device 1.");
                        (value.TargetInformationVM as ARMusicViewModel).AndroidDataToAndroidDevice(value.MusicImportData);
                        LogMessager.WriteInfo("android ARMusicViewModel to device 2.");
                    }
                    else if (value.TargetInformationVM is ARiBookViewModel)
                    {
                        LogMessager.WriteInfo("android ARiBookViewModel to device 1.");
                        (value.TargetInformationVM as ARiBookViewModel).AndroidDataToAndroidDevice(value.iBookImportData);
                        LogMessager.WriteInfo("android ARiBookViewModel to device 2.");
                    }
                    else if (value.TargetInformationVM is ARCompressViewModel)
                    {
                        LogMessager.WriteInfo("android ARCompressViewModel to device 1.");
                        (value.TargetInformationVM as ARCompressViewModel).AndroidDataToAndroidDevice(value.CompressImportData);
                        LogMessager.WriteInfo("android ARCompressViewModel to device 2.");
                    }
                    else if (value.TargetInformationVM is ARApkViewModel)
                    {
                        LogMessager.WriteInfo("android ARApkViewModel to device 1.");
                        (value.TargetInformationVM as ARApkViewModel).AndroidDataToAndroidDevice(value.ApkImportData);
                        LogMessager.WriteInfo("android ARApkViewModel to device 2.");
                    }
                    currentDetailInfo.TransferFileInfoEvent -= importDataEvent;
                    currentDetailInfo.ImportResultEvent -= ad_SingleTransferResultEvent;
                }
                // The reached percentage becomes the base, and with no successes there is a 500 ms
                // pause before the bar is set full.
                AverageProgress = ProgressValue;
                if (SuccessCount == 0)
                {
                    Thread.Sleep(500);
                }
                ProgressValue = 100.0;
                barValue = Math.Round(_probarWidth * ProgressValue / 100.0, 2);
                TransferProgress = barValue;
                // TotalCount is 0 after the parse step, so the total is mostly InforTotalCount.
                // For example, 10 contacts and 5 call logs give 15; the cast drops any fraction.
                int totalCount = (int)(TotalCount + InforTotalCount);
                LogMessager.WriteInfo($"Current successCount:{SuccessCount},totalCount:{totalCount}");
                TotalCount = totalCount;
                // The count text must be built before TransferComplete clears the caches and
                // raises the completion events.
                TransferCount(SuccessCount, totalCount);
                TransferComplete();
            });
            thread.Name = "StartInformationThread";
            thread.Start();
        }

        /// <summary>
        /// Builds a new list: HEIC files (the extension ends with "heic" in any case) are converted
        /// by HEIFHelper and replaced by the JPG of the same name in the same folder. Other
        /// existing files are passed through, and missing files are dropped. A null list returns
        /// null. For example, C:\x\IMG_1.HEIC becomes C:\x\IMG_1.jpg.
        /// </summary>
        private List<string> CheckNeedConvertFile(List<string> list)
        {
            List<string> checkedFiles = new List<string>();
            if (list == null)
            {
                return null;
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (File.Exists(list[i]))
                {
                    string extension = Path.GetExtension(list[i]);
                    string baseName = Path.GetFileNameWithoutExtension(list[i]);
                    // A file with no base name gets a new GUID in "N" format (32 hex digits) so
                    // the JPG name is not empty.
                    if (string.IsNullOrEmpty(baseName))
                    {
                        baseName = Guid.NewGuid().ToString("N");
                    }
                    // Each path must contain a backslash; otherwise LastIndexOf returns -1 and
                    // Substring throws.
                    string folder = list[i].Substring(0, list[i].LastIndexOf("\\"));
                    string jpgPath = Path.Combine(folder, baseName) + ".jpg";
                    if (!string.IsNullOrEmpty(extension) && extension.ToLower().EndsWith("heic"))
                    {
                        CurrTranferFile = string.Format(LanguageResManager.GetResourceValue("ImportSync_id_13"), Path.GetFileName(list[i]));
                        HEIFHelper.Heic2Jpg(extension, list[i], baseName, folder);
                        // The JPG is added only if it exists after conversion, so a failed
                        // conversion drops the photo.
                        if (File.Exists(jpgPath))
                        {
                            checkedFiles.Add(jpgPath);
                        }
                    }
                    else
                    {
                        checkedFiles.Add(list[i]);
                    }
                }
            }
            return checkedFiles;
        }

        /// <summary>
        /// Passes the target view model's text to the UI unchanged.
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
        /// A success adds the reported item count to SuccessCount; every callback, successful or
        /// not, advances InforAddCount by one.
        /// </summary>
        private void ad_SingleTransferResultEvent(bool isSucess, int count)
        {
            if (isSucess)
            {
                SuccessCount += count;
            }
            InforAddCount += 1.0;
            InformationAddProgress();
        }

        /// <summary>
        /// The percentage is round(InforAddCount / InforTotalCount, 4) * 100 / recoveryItemCount.
        /// For example, 3 of 8 with one section gives 37.5 (width 135), and with two sections
        /// 18.75. Because callbacks are compared with items, it reaches 100 only when one callback
        /// arrives per counted item.
        /// </summary>
        private void InformationAddProgress()
        {
            double value = Math.Round(InforAddCount / InforTotalCount, 4) * 100.0 / recoveryItemCount;
            value = Math.Round(value, 4);
            double totalProgress = 0.0;
            if (AverageProgress == 0.0)
            {
                totalProgress = value;
            }
            else if (AverageProgress > 0.0)
            {
                totalProgress = value + AverageProgress;
            }
            if (totalProgress >= ProgressValue && totalProgress <= 100.0)
            {
                ProgressValue = totalProgress;
            }
            double barValue = Math.Round(_probarWidth * ProgressValue / 100.0, 2);
            OnCloseProgressWaitAnimation(barValue);
            if (barValue >= _probarWidth)
            {
                TransferProgress = _probarWidth;
            }
            else
            {
                TransferProgress = barValue;
            }
            if (CloneSingleSyncProgressEvent != null)
            {
                CloneSingleSyncProgressEvent(TransferProgress);
            }
        }

        /// <summary>
        /// Finishes the skip path and the nothing-to-send path on ToDeviceThread. With no successes
        /// it pauses 1000 ms, then sets 100 percent, builds the count text and completes.
        /// </summary>
        private void iProgress_FileProgressCompleteEvent()
        {
            _probarCacheWidth += TransferProgress;
            AverageProgress = ProgressValue;
            if (SuccessCount == 0)
            {
                Thread.Sleep(1000);
            }
            ProgressValue = 100.0;
            double barValue = Math.Round(_probarWidth * ProgressValue / 100.0, 2);
            TransferProgress = barValue;
            if (CloneSingleSyncProgressEvent != null)
            {
                CloneSingleSyncProgressEvent(TransferProgress);
            }
            LogMessager.WriteInfo($"Current successCount:{SuccessCount},totalCount:{TotalCount}");
            TransferCount(SuccessCount, TotalCount);
            TransferComplete();
        }

        /// <summary>
        /// Clamps success into 0 to transferCount and uses 0 when the total is 0; for example, 12
        /// of 10 becomes 10. For unregistered copies it records FreeItems minus the clamped
        /// success.
        /// </summary>
        private void TransferCount(int success, int transferCount)
        {
            if (success < 0)
            {
                success = 0;
            }
            if (success > transferCount)
            {
                success = transferCount;
            }
            if (transferCount == 0)
            {
                success = 0;
            }
            if (!SoftwareInfo.IsRegister)
            {
                int freeItems = ProgramValidTools.getInstance().FreeItems;
                int num = success;
                int transNum = freeItems - num;
                ProgramValidTools.getInstance().RecordTransFreeCount(transNum);
            }
            if (_isAllToDevice)
            {
                return;
            }
            string template = "";
            // Uses the singular template for 0 or 1 successes and the plural one otherwise.
            template = ((success <= 1) ? LanguageResManager.GetResourceValue("Transfer_text_complete_tip") : LanguageResManager.GetResourceValue("Transfer_text_complete_tips"));
            // Empty pieces are removed. A template starting or ending with the marker gives one
            // piece, and the count goes first. Two pieces give text, count, text; for example,
            // "Done XXXX files" with 3 of 5 shows "Done 3 / 5 files". Any further pieces are not
            // shown.
            string[] arrayText = template.Split(new string[1]
            {
                "XXXX"
            }, StringSplitOptions.RemoveEmptyEntries);
            if (arrayText != null && arrayText.Length != 0 && Application.Current != null)
            {
                // The TextBlock is built through the dispatcher because WPF elements must be
                // created on the UI thread, and this method runs on a worker thread.
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    CompleteTextBlock = new TextBlock();
                    CompleteTextBlock.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                    CompleteTextBlock.FontSize = 13.0;
                    if (arrayText.Length == 1)
                    {
                        Run run = new Run();
                        run.Text = success + " / " + transferCount;
                        CompleteTextBlock.Inlines.Add(run);
                        Run run2 = new Run();
                        run2.Text = arrayText[0];
                        CompleteTextBlock.Inlines.Add(run2);
                    }
                    else
                    {
                        Run run3 = new Run();
                        run3.Text = arrayText[0];
                        CompleteTextBlock.Inlines.Add(run3);
                        Run run4 = new Run();
                        run4.Text = success + " / " + transferCount;
                        CompleteTextBlock.Inlines.Add(run4);
                        Run run5 = new Run();
                        run5.Text = arrayText[1];
                        CompleteTextBlock.Inlines.Add(run5);
                    }
                });
            }
        }

        /// <summary>
        /// Marks the transfer complete, sets the bar full and switches the panels to their finished
        /// state. It builds the view-file links, stops the animation, and clears the collected data
        /// so the instance holds nothing to resend. Then it raises the completion events and
        /// deletes the temporary files.
        /// </summary>
        private void TransferComplete()
        {
            base.IsTransferComplete = true;
            TransferProgress = _probarWidth;
            if (CloneSingleSyncProgressEvent != null)
            {
                CloneSingleSyncProgressEvent(TransferProgress);
            }
            // For unregistered copies, records FreeItems minus the unclamped SuccessCount.
            if (!SoftwareInfo.IsRegister)
            {
                int value = ProgramValidTools.getInstance().FreeItems - SuccessCount;
                ProgramValidTools.getInstance().RecordTransFreeCount(value);
            }
            TransferCompleteVisual = Visibility.Visible;
            TransferInfoVisual = Visibility.Collapsed;
            TransferCompleteImgVisual = Visibility.Visible;
            TransferImgVisual = Visibility.Hidden;
            CreateExportViewFiles();
            StopTransferAnimation();
            ProgramCaches instence = ProgramCaches.getInstence();
            if (instence.IsAirSyncing)
            {
                instence.IsAirSyncing = false;
            }
            // Clearing _toDeviceDictionary also clears the dictionary the caller passed to the
            // constructor.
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
            // Path.Combine always returns text here, so deletion depends only on whether the
            // folder exists.
            string tempFolder = Path.Combine(exportTempPath, "Temp");
            if (!string.IsNullOrEmpty(tempFolder) && Directory.Exists(tempFolder))
            {
                ToolsHelperView.DeleteFolderFiles(tempFolder);
            }
            GC.Collect();
        }

        /// <summary>
        /// On the UI thread, it shows either two links separated by a "|" button, when any item was
        /// skipped or failed, or the completion text with a back link. In the second case only the
        /// text before the first marker is shown.
        /// </summary>
        private void CreateExportViewFiles()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    ViewFileTextBlock = new TextBlock();
                    ViewFileTextBlock.FontSize = 13.0;
                    ResultDataManager resultDataManager = ResultDataManager.getInstence();
                    if (resultDataManager.SkipCount > 0 || resultDataManager.FailedCount > 0)
                    {
                        FontButtonControl backViewButton = UITools.CreateReviewBtn("BackViewBtnStyle");
                        backViewButton.ButtonText = LanguageResManager.GetResourceValue("Show_Transfer_text_complete_viewfile_2");
                        backViewButton.Margin = new Thickness(0.0, 0.0, 0.0, -3.0);
                        // The back link returns to the earlier view through OnBackViewCommand; the
                        // second link opens the result window.
                        backViewButton.Command = new RelayCommand(delegate
                        {
                            OnBackViewCommand();
                        });
                        ViewFileTextBlock.Inlines.Add(backViewButton);
                        FontButtonControl separatorButton = UITools.CreateReviewBtn("BackViewBtnStyle");
                        separatorButton.ButtonText = "|";
                        separatorButton.Margin = new Thickness(10.0, 0.0, 10.0, -3.0);
                        ViewFileTextBlock.Inlines.Add(separatorButton);
                        FontButtonControl resultWindowButton = UITools.CreateReviewBtn("BackViewBtnStyle");
                        resultWindowButton.ButtonText = LanguageResManager.GetResourceValue("Show_ResultWindow_linkTips");
                        resultWindowButton.Margin = new Thickness(0.0, 0.0, 0.0, -3.0);
                        resultWindowButton.Command = new RelayCommand(delegate
                        {
                            OnResultWindowCommand();
                        });
                        ViewFileTextBlock.Inlines.Add(resultWindowButton);
                    }
                    else
                    {
                        string resourceValue = LanguageResManager.GetResourceValue("Transfer_text_complete_viewfile");
                        if (!string.IsNullOrEmpty(resourceValue))
                        {
                            ViewFileTextBlock = new TextBlock();
                            ViewFileTextBlock.FontSize = 13.0;
                            // StringSplitOptions.None guarantees pieces[0] exists even if the
                            // marker is absent.
                            string[] pieces = resourceValue.Split(new string[1]
                            {
                                "XXXX"
                            }, StringSplitOptions.None);
                            Run run = new Run();
                            run.Text = pieces[0];
                            run.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                            ViewFileTextBlock.Inlines.Add(run);
                            FontButtonControl backViewButton = UITools.CreateReviewBtn("BackViewBtnStyle");
                            backViewButton.Margin = new Thickness(0.0, 0.0, 0.0, -3.0);
                            backViewButton.Command = new RelayCommand(delegate
                            {
                                OnBackViewCommand();
                            });
                            ViewFileTextBlock.Inlines.Add(backViewButton);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Raises the close event with this instance, resets the completion flags and shows the
        /// search control again; the language menu stays disabled.
        /// </summary>
        public void OnBackViewCommand()
        {
            if (ClosetoDeviceViewEvent != null)
            {
                ClosetoDeviceViewEvent(this);
            }
            CleanCaches();
            ProgramCaches instence = ProgramCaches.getInstence();
            instence.MainWindowVM.SetSearchControlVisibility(true);
            instence.MainWindowVM.LanguageMenuEnabled = false;
        }

        private void OnResultWindowCommand()
        {
            ToolsHelperView.OpenResultWindow();
        }

        /// <summary>
        /// Resets the base completion and limit flags and drops the current view model reference so
        /// the next transfer starts without them.
        /// </summary>
        public void CleanCaches()
        {
            base.IsTransferComplete = false;
            base.IsLimitWinOcurd = false;
            currentDetailInfo = null;
            GC.Collect();
        }

        /// <summary>
        /// Runs only when ExprotControl is set. It sets the bar full and starts that control's wait
        /// animation on the UI thread.
        /// </summary>
        private void OnProgressWaitAnimation()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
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
                });
            }
        }

        /// <summary>
        /// Stops the wait animation once the given width is above 1 and the control is still
        /// animating. For example, a width of 0.36 (0.1 percent) keeps it running.
        /// </summary>
        private void OnCloseProgressWaitAnimation(double width)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    if (ExprotControl is AndroidTransferExportControl)
                    {
                        AndroidTransferExportControl androidTransferExportControl = ExprotControl as AndroidTransferExportControl;
                        if (width > 1.0 && androidTransferExportControl.IsAnimation)
                        {
                            androidTransferExportControl.StopWaitAnimation();
                        }
                    }
                    else if (ExprotControl is TransferingControl)
                    {
                        TransferingControl transferingControl = ExprotControl as TransferingControl;
                        if (width > 1.0 && transferingControl.IsAnimation)
                        {
                            transferingControl.StopWaitAnimation();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// At completion, AndroidTransferExportControl gets StopAnimationContorl and
        /// TransferingControl gets StopWaitAnimation.
        /// </summary>
        private void StopTransferAnimation()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    if (ExprotControl is AndroidTransferExportControl)
                    {
                        AndroidTransferExportControl androidTransferExportControl = ExprotControl as AndroidTransferExportControl;
                        if (androidTransferExportControl != null)
                        {
                            androidTransferExportControl.StopAnimationContorl();
                        }
                    }
                    else if (ExprotControl is TransferingControl)
                    {
                        (ExprotControl as TransferingControl).StopWaitAnimation();
                    }
                });
            }
        }

        /// <summary>
        /// Lowercases the extension and strips its dots. mp4, m4v and mov give Video, m4a gives
        /// VoiceMemo, and m4r and ogg give RingTone. Anything else, including an empty or null
        /// extension, gives Music. For example, ".M4V" becomes "m4v" and gives Video.
        /// </summary>
        private ContentEnum CheckImportFileType(string extension)
        {
            ContentEnum result = ContentEnum.Music;
            string ext = "";
            if (!string.IsNullOrEmpty(extension))
            {
                ext = extension.ToLower();
                ext = ext.Replace(".", "");
                switch (ext)
                {
                    case "mp4":
                    case "m4v":
                    case "mov":
                        result = ContentEnum.Video;
                        break;
                    case "m4a":
                        result = ContentEnum.VoiceMemo;
                        break;
                    case "m4r":
                    case "ogg":
                        result = ContentEnum.RingTone;
                        break;
                    default:
                        result = ContentEnum.Music;
                        break;
                }
            }
            return result;
        }
    }
}
