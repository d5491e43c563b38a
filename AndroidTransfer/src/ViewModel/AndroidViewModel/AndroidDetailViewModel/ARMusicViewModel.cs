/*
 * Loads and manages the music list of a connected Android device for a WPF detail page, and moves
 * tracks between that device and the PC. The constructor starts a background load that queries
 * albums and tracks through HttpAudio and rebuilds the bound AudioList on the UI dispatcher. A
 * long-lived worker thread then fetches album artwork for items pushed onto a shared stack,
 * sleeping on an AutoResetEvent between batches. Most transfer methods turn the selected or all
 * list items into HttpAudioModel tracks, attach handlers to the shared HttpAudio object around one
 * blocking call, then detach them. Search swaps AudioList for a filtered subset and restores it
 * from the CachesAudioList snapshot.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.iTunes;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Communicate.Audio;
using AdHttpCommLibrary.Model;
using SyncLibrary.Converter.ConvertTools;
using SyncLibrary.Converter.MediaInfo;
using ToolsHelper.GoogleTracing;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using ToolsHelper.Tool;
using ToolsHelper.MediaInfo;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    /// <summary>
    /// Implements IRefreshAndDel through Refresh and Delete. Members not declared here, such as
    /// successCount, totalCount, totalSize, IsSkip, IsHasData and the On...Event raisers, are
    /// inherited from DetailManagerBase and shared by every transfer method below.
    /// </summary>
    public class ARMusicViewModel : DetailManagerBase, IRefreshAndDel
    {
        /// <summary>
        /// Created on the first load from the menu item's IPAddressPort and then kept for the
        /// object's lifetime, so every later query, export, import and delete goes through this one
        /// instance. Methods that call it without a null check rely on a load having already run.
        /// </summary>
        public HttpAudio _httpAduio = null;
        /// <summary>
        /// Raw track list from the last Query. LoadUISourceData builds AudioList from it,
        /// CheckIsAlreadyExist matches candidate files against it, and RemoveCollection prunes
        /// deleted ids from it. It is set to null when a clone erases the device, so duplicate
        /// detection then finds nothing.
        /// </summary>
        private List<HttpAudioModel> data;
        /// <summary>
        /// Assigned from outside. It is only checked for null before its select-all checkbox state
        /// is refreshed after a load or a delete.
        /// </summary>
        public ARMusicControl viewControl;

        /// <summary>
        /// The current item and photo sizes start equal to the defaults below and are only changed
        /// by ResetSize through the notifying properties.
        /// </summary>
        private double _photoItemWidth = 174;
        private double _photoItemHeight = 218;
        private double _photoWidth = 150;
        private double _photoHeight = 150;
        private List<HttpAudioAlbumModel> _httpAudioAlbums;
        /// <summary>
        /// Full-list snapshot taken on the first search. Null means no search is active. Each
        /// reload resets it to null, so the next search takes a fresh snapshot.
        /// </summary>
        public List<AndroidAudioDataModel> CachesAudioList;
        /// <summary>
        /// Left at the enum default, Visibility.Visible, so the tile view starts shown while
        /// isGridVidwVisiable starts Hidden.
        /// </summary>
        private Visibility isTileViewVisiable;
        /// <summary>
        /// Each of the four size setters raises OnPropertyChanged, so bound item templates resize
        /// as soon as ResetSize writes new values.
        /// </summary>
        public double PhotoItemWidth
        {
            get
            {
                return _photoItemWidth;
            }
            set
            {
                _photoItemWidth = value;
                OnPropertyChanged("PhotoItemWidth");
            }
        }
        public double PhotoItemHeight
        {
            get
            {
                return _photoItemHeight;
            }
            set
            {
                _photoItemHeight = value;
                OnPropertyChanged("PhotoItemHeight");
            }
        }
        public double PhotoWidth
        {
            get
            {
                return _photoWidth;
            }
            set
            {
                _photoWidth = value;
                OnPropertyChanged("PhotoWidth");
            }
        }
        public double PhotoHeight
        {
            get
            {
                return _photoHeight;
            }
            set
            {
                _photoHeight = value;
                OnPropertyChanged("PhotoHeight");
            }
        }
        #region DataSource

        /// <summary>
        /// Fixed base sizes that ResetSize adds its extra width to. They are never written, so
        /// repeated resizes do not accumulate.
        /// </summary>
        private double defaultPhotoItemWidth = 174;
        private double defaultPhotoItemHeight = 218;
        private double defaultPhotoWidth = 150;
        private double defaultPhotoHeight = 150;
        /// <summary>
        /// Collection bound by the view. The load and search paths change it inside
        /// Dispatcher.Invoke, because changes to a bound ObservableCollection have to run on the UI
        /// thread.
        /// </summary>
        private ObservableCollection<AndroidAudioDataModel> audioList = new ObservableCollection<AndroidAudioDataModel>();
        private Visibility isGridVidwVisiable = Visibility.Hidden;

        /// <summary>
        /// The setter raises no property-change notice, so the code here clears and refills the
        /// existing instance instead of assigning a new one.
        /// </summary>
        public ObservableCollection<AndroidAudioDataModel> AudioList
        {
            get
            {
                return audioList;
            }
            set
            {
                audioList = value;
            }
        }
        #endregion
        #region Events

        /// <summary>
        /// Starts unsignaled. The artwork worker waits on it once the stack is empty, and
        /// LoadArtWork or StopLoadImageThread sets it. Being auto-reset, one Set releases one wait,
        /// and a Set made while the worker is busy stays pending until its next WaitOne.
        /// </summary>
        private AutoResetEvent mEvent = new AutoResetEvent(false);

        #endregion
        /// <summary>
        /// Static, so every instance shares this one lock. It guards all access to _stackUrl
        /// between the UI thread and the artwork worker.
        /// </summary>
        private static readonly object thumbnailUrlLock = new object();
        /// <summary>
        /// LIFO queue of items waiting for artwork: the most recently pushed page is served first.
        /// </summary>
        private Stack<AndroidAudioDataModel> _stackUrl = new Stack<AndroidAudioDataModel>();
        /// <summary>
        /// Null means no artwork worker exists. LoadArtWork starts a new one only in that case, and
        /// StopLoadImageThread sets it back to null.
        /// </summary>
        private Thread _loadThumnailThread = null;
        private static readonly object isLoopLock = new object();
        /// <summary>
        /// Loop condition for both artwork loops. It is read on the worker and written from other
        /// threads, so it is only accessed through IsLoop and its lock.
        /// </summary>
        private bool _isLoop = true;
        /// <summary>
        /// Selection captured by Delete and consumed by deleteWindow_LoadSucessEvent once the
        /// progress window has loaded, then cleared.
        /// </summary>
        private List<HttpAudioModel> ARMusicDeleted;
        private DeleteProgressWindow deleteWindow;
        /// <summary>
        /// Remembered by ConvertFileNameEvent so ConvertProgressEvent can show the same file name
        /// next to each percentage.
        /// </summary>
        private string currConvertFileName = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public ARMusicViewModel(MenuItemModel menuItem)
            : base(menuItem)
        {
            // Sets up the empty-state view before loading. InitMusicData returns at once, because
            // the actual load runs on its own thread.
            this.CreateNoDataControl(null, null, null, true);
            InitMusicData();
        }

        /// <summary>
        /// Runs the whole load on a thread named MusicThread. The finally block always leaves the
        /// page usable: it updates the count, the empty-state and loading visibilities, the
        /// buttons, the refresh flag and the select-all state, even when loading threw.
        /// </summary>
        private void InitMusicData()
        {
            new Thread(new ThreadStart(() => 
            {
                try
                {
                    UpdateLoadDataProgress(); 
                    LoadAudioTracks();
                }
                catch (Exception ex)
                {
                    // Load exceptions are only logged. The finally block still runs, so the page
                    // leaves its loading state with whatever AudioList now holds.
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Load Android Music exception:" + ex.Message);
                }
                finally
                {
                    //更新数据总数
                    this.menuItemModel.CountNumber = AudioList == null ? 0 : this.AudioList.Count;
                    // A count of zero shows the empty-state view. CountVisibiliy is made Visible
                    // only for a non-zero count and is not reset here.
                    if (menuItemModel.CountNumber > 0)
                    {
                        menuItemModel.CountVisibiliy = Visibility.Visible;
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                    // The loading indicator is hidden on both outcomes.
                    IsDataLoading = Visibility.Collapsed;

                    //更新按钮
                    SetDetailToolsBtnEnable(true);

                    // Clearing IsRefreshData here is what lets the next Refresh call through,
                    // because Refresh returns early while the flag is true.
                    menuItemModel.IsBtnEnabled = true;
                    menuItemModel.IsLoadComplete = true;
                    IsRefreshData = false;

                    //更新CheckAll状态
                    if (System.Windows.Application.Current != null)
                    {
                        // Invoke blocks this worker until the checkbox state has been updated on
                        // the UI thread.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (viewControl != null && viewControl._baseCheck != null)
                            {
                                viewControl.CheckSelactAllState();
                            }
                        }));
                    }
                    // Any search snapshot from before the reload refers to old items, so it is
                    // dropped and the next search snapshots the new list.
                    CachesAudioList = null;
                }
            })) { Name = "MusicThread" }.Start();
        }

        /// <summary>
        /// Shows the loading state, disables the tool buttons, then queries the album list followed
        /// by the track list. If either query throws, the exception is logged, data keeps whatever
        /// it held before, and LoadUISourceData rebuilds the view from that.
        /// </summary>
        private void LoadAudioTracks()
        {
            IsDataLoading = Visibility.Visible;
            SetDetailToolsBtnEnable(false);

            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query android music from apk");
                if (_httpAduio == null)
                {
                    // First use creates the communicator. The inherited arCommunicate field is
                    // pointed at the same object.
                    _httpAduio = new HttpAudio(menuItemModel.IPAddressPort);
                    this.arCommunicate = _httpAduio;
                }
                _httpAudioAlbums = _httpAduio.RequestAudioAlbumList < List<HttpAudioAlbumModel>>();
                data = _httpAduio.Query<List<HttpAudioModel>>();
                // A null or empty result is only logged. LoadUISourceData then leaves the list
                // empty.
                if (data != null && data.Count > 0)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query android music from apk end.count:" + data.Count);
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query android music from apk failed");
                }
            }
            catch (Exception e)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query Device music Is Error. Exception:" + e.Message);
            }

           LoadUISourceData();
        }

        /// <summary>
        /// Clears AudioList, rebuilds it from data on the UI thread, queues artwork for the first
        /// page, and updates the statistics.
        /// </summary>
        private void LoadUISourceData()
        {
            // Without a running Application, for example during shutdown, it returns before
            // anything is touched, including the statistics.
            if (Application.Current == null) { return; }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Clearing runs in its own Invoke, so the list is emptied even when data turns out
                // to be null and nothing is added back.
                if (AudioList != null && AudioList.Count > 0) { AudioList.Clear(); }
            }));

            // With null or empty data the list stays cleared and StatisticalData reports zero
            // items.
            if (data != null && data.Count >= 1)
            {
                if (Application.Current == null) { return; }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (HttpAudioModel item in data)
                    {
                        AndroidAudioDataModel audioModel = new AndroidAudioDataModel(item);
                        // Time is divided by 1000 before formatting, so a track with Time 245000
                        // is shown from 245 seconds.
                        audioModel.BindTime = ToolsHelperView.GetTimeString(Convert.ToInt64(audioModel.Time / 1000));
                        AudioList.Add(audioModel);
                    }

                    if (AudioList != null && AudioList.Count > 0)
                    {
                        //清空堆栈线程  
                        lock (thumbnailUrlLock)
                        {
                            // Artwork requests left over from the previous load point at items no
                            // longer in the list, so they are discarded before queueing the new
                            // page.
                            if (_stackUrl != null && _stackUrl.Count > 0) { _stackUrl.Clear(); }
                        }
                        // Only the first page is queued, up to 10 items: 4 tracks queue 4, and 37
                        // tracks queue 10.
                        int maxCount = AudioList.Count >= 10 ? 10 : AudioList.Count;
                        List<AndroidAudioDataModel> audios = AudioList.Take(maxCount).ToList();
                        LoadArtWork(audios);
                    }
                }));
            }
            //统计     
            StatisticalData();
        }

        #region View Properties

        /// <summary>
        /// The grid and tile visibility properties are toggled as a pair by the
        /// SwitchMediaView...Method calls and notify the view on each change.
        /// </summary>
        public Visibility IsGridViewVisiable
        {
            get
            {
                return isGridVidwVisiable;
            }
            set
            {
                isGridVidwVisiable = value;
                this.OnPropertyChanged("IsGridViewVisiable");
            }
        }
        public Visibility IsTileViewVisiable
        {
            get
            {
                return isTileViewVisiable;
            }
            set
            {
                isTileViewVisiable = value;
                this.OnPropertyChanged("IsTileViewVisiable");
            }
        }

        /// <summary>
        /// Lock-protected so the artwork worker sees a stop request made on another thread.
        /// </summary>
        public bool IsLoop
        {
            get
            {
                lock (isLoopLock)
                {
                    return _isLoop;
                }
            }
            set
            {
                lock (isLoopLock)
                {
                    _isLoop = value;
                }
            }
        }
        #endregion

        #region Load Data

        /// <summary>
        /// Queues items for artwork and wakes the worker, or starts it if none exists. An empty or
        /// null list does nothing.
        /// </summary>
        public void LoadArtWork(List<AndroidAudioDataModel> panelPhotoVM)
        {
            if (panelPhotoVM != null && panelPhotoVM.Count > 0)
            {
                lock (thumbnailUrlLock)
                {
                    // When more than 10 requests are pending, only the 10 on top are kept. Popping
                    // them into currPageItem reverses their order, and building a stack from
                    // currPageItem reverses it again, so with 12 pending the top 10 stay in their
                    // original order and the bottom 2 are dropped.
                    if (_stackUrl.Count > 10)
                    {
                        Stack<AndroidAudioDataModel> currPageItem = new Stack<AndroidAudioDataModel>();
                        for (int i = 0; i < 10; i++)
                        {
                            currPageItem.Push(_stackUrl.Pop());
                        }
                        _stackUrl = new Stack<AndroidAudioDataModel>(currPageItem);
                    }

                    // Pushing from the last index down leaves panelPhotoVM[0] on top, so items
                    // load in list order.
                    for (int i = panelPhotoVM.Count - 1; i > -1; i--)
                    {
                        _stackUrl.Push(panelPhotoVM[i]);
                    }
                }
                // If no worker exists one is started. Otherwise Set wakes the waiting worker, or
                // leaves a pending signal if it is still draining.
                if (_loadThumnailThread == null)
                {
                    IsLoop = true;
                    GetArtWorkFromAPK();
                }
                else
                {
                    mEvent.Set();
                }
            }
        }

        /// <summary>
        /// Starts the artwork worker once. The inner loop pops and loads items until the stack is
        /// empty, then the outer loop blocks on mEvent. Both loops end when IsLoop becomes false.
        /// </summary>
        private void GetArtWorkFromAPK()
        {

            if (_loadThumnailThread == null)
            {
                _loadThumnailThread = new Thread(new ThreadStart(() =>
                {

                    while (IsLoop)
                    {
                        while (IsLoop)
                        {
                            AndroidAudioDataModel panelAudioVM = null;
                            lock (thumbnailUrlLock)
                            {
                                if (_stackUrl.Count > 0)
                                {
                                    panelAudioVM = _stackUrl.Pop();
                                }
                            }
                            // An empty stack leaves the inner loop so the worker can wait for the
                            // next batch.
                            if (panelAudioVM == null) { break; }
                            //没有加载成功过，则重新加载
                            if (!panelAudioVM.IsDownloadSuccess && !string.IsNullOrEmpty(panelAudioVM.AlbumId))
                            {
                                // A blocking request on the worker thread, so a slow device delays
                                // only artwork loading and not the UI.
                                panelAudioVM.ImageData = _httpAduio.QueryAudioArtWork(panelAudioVM.Audiotrack);
                                // Payloads of 4 bytes or fewer are ignored, and the item stays
                                // eligible for another attempt.
                                if (panelAudioVM.ImageData != null && panelAudioVM.ImageData.Length > 4)
                                {
                                    // The BitmapSource is created and assigned on the UI thread
                                    // because the bound image property is read there.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        BitmapSource albumArt = ImageHelper.GetBitMapSource(panelAudioVM.ImageData, 216);
                                        if (albumArt != null)
                                        {
                                            panelAudioVM.AudioArtworkImage = null;
                                            panelAudioVM.AudioArtworkImage = albumArt;
                                            // Marking success stops the item being fetched again
                                            // when it is queued a second time, and the raw bytes
                                            // are released once decoded. If decoding returns null,
                                            // IsDownloadSuccess stays false and a later queueing
                                            // retries.
                                            panelAudioVM.IsDownloadSuccess = true;//加载成功
                                            panelAudioVM.ImageData = null;
                                        }
                                    }));
                                }
                            }
                        }

                        // Blocks until LoadArtWork queues more items or StopLoadImageThread
                        // signals shutdown.
                        mEvent.WaitOne();
                    }

                }));
                _loadThumnailThread.Name = "GetAudioArtWorkThread";
                _loadThumnailThread.Start();
            }
        }
        #endregion

        /// <summary>
        /// Clearing IsLoop and then setting the event lets a waiting worker exit both loops. A
        /// worker in the middle of a fetch finishes that item first. Nulling the reference means
        /// the next LoadArtWork starts a new thread.
        /// </summary>
        public void StopLoadImageThread()
        {
            IsLoop = false;
            mEvent.Set();
            lock (thumbnailUrlLock)
            {
                if (_stackUrl != null && _stackUrl.Count > 0) { _stackUrl.Clear(); }
            }
            _loadThumnailThread = null;
        }

        #region Operation
        /// <summary>
        /// Add Data
        /// </summary>
        public override void AddData()
        {
            //文件选择对话框
            string[] openfilepaths = null;
            // A drag-and-drop import takes the dropped paths and resets the drop state. Otherwise
            // a multi-select file dialog opens with the category's media filter.
            if (IsDropImport)
            {
                if (DropFilePathes != null)
                {
                    openfilepaths = DropFilePathes;
                }
                IsDropImport = false;
                DropFilePathes = null;
            }
            else
            {
                string filter = GetMediaFilter();
                // Without a filter no dialog opens and the import is abandoned.
                if (string.IsNullOrEmpty(filter))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Get Media Filter Error.");
                    return;
                }
                openfilepaths = ToolsHelperView.FileChooseDialog(filter, true);
            }

            // Cancelling the dialog or dropping nothing ends here after logging.
            if (openfilepaths == null || openfilepaths.Count() == 0)
            {
                IsDropImport = false;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }

            //过滤已存在的文件
            MediaTypeDll MI = new MediaTypeDll();
            // Files matching an already loaded track (see CheckIsAlreadyExist) are left out and
            // recorded as skipped under MSG_TranResult_Skiped_Existed.
            List<string> filterFilePathes = new List<string>();
            foreach (string item in openfilepaths)
            {
                var existItem = CheckIsAlreadyExist(item, MI);
                if (existItem == null)
                {
                    filterFilePathes.Add(item);
                }
                else
                {
                    ResultDataManager.getInstence().AddSkipToCollection(Path.GetFileName(item), "MSG_TranResult_Skiped_Existed");
                }
            }

            // One MediaTypeDll instance is reused for every file and closed once after the loop.
            if (MI != null) { MI.Close(); }

            // When every chosen file already exists, only a message is shown and no import starts.
            if (filterFilePathes.Count <= 0)
            {
                //系统内提示对话框
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Exist_Selected"), ButtonType.Ok, false, "", ImageType.Alert);
                return;
            }
            // Going over the AddDataCount resource value only shows a notice. The import then
            // continues with the full filtered list.
            if (filterFilePathes.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount"))), ButtonType.Ok, false, "", ImageType.Alert);
            }

            LogMessager.WriteInfo(string.Format("Import {0} file count:{1}", menuItemModel.ItemCategory, openfilepaths.Count()));

            // The import runs inside AndroidImportViewModel using the shared _httpAduio. Its
            // completion triggers a Refresh, and closing its view removes it.
            androidTransferVM = new AndroidImportViewModel(filterFilePathes.ToArray(), menuItemModel, _httpAduio, null);
            androidTransferVM.ImportCompletedEvent += new AndroidImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            androidTransferVM.CloseExportViewEvent += new AndroidImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            AndroidTransferExportControl androidImportControl = new AndroidTransferExportControl(menuItemModel);
            androidImportControl.DataContext = androidTransferVM;
            OnOpenTransferViewEvent(androidImportControl);
        }

        /// <summary>
        /// Detaches from the import view model and drops it before asking the host to close the
        /// transfer view.
        /// </summary>
        private void transferVM_CloseExportViewEvent()
        {
            androidTransferVM.CloseExportViewEvent -= transferVM_CloseExportViewEvent;
            androidTransferVM = null;
            OnCloseTransferViewEvent();
        }

        /// <summary>
        /// Detaches the completion handler, clears any drag-and-drop state, and reloads the list so
        /// imported tracks appear.
        /// </summary>
        private void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            if (androidTransferVM != null)
            {
                androidTransferVM.ImportCompletedEvent -= transferVM_ImportCompletedEvent;
            }

            if (IsDropImport)
            {
                DropFilePathes = null;
            }
            IsDropImport = false;

            this.Refresh();
        }

        public string GetMediaFilter()
        {
            return ToolsHelperView.GetMediaFilter(menuItemModel.ItemCategory, true);
        }

        /// <summary>
        /// Resets the transfer counters, collects the target tracks, and hands them to an
        /// AdAudioToiTunes manager whose blocking ToiTunes call reports progress through the three
        /// handlers attached around it. The success count is then copied from the manager and
        /// reported.
        /// </summary>
        public override void AddToiTunes(bool isAllExport)
        {
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            if (this.menuItemModel == null) { return; }
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes start!", menuItemModel.MenuItemName));
            this.OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            IEnumerable<AndroidAudioDataModel> exportItems = GetOperationItems(isAllExport);
            if (exportItems == null || exportItems.Count() == 0)
            {
                // With nothing to transfer, progress jumps to 100 so the transfer view can finish.
                OnTransferProgressEvent(100);
                return;
            }
            List<HttpAudioModel> tracks = new List<HttpAudioModel>();
            foreach (var item in exportItems)
            {
                // A skip stops collecting tracks, but the tracks gathered so far are still handed
                // to the manager. CheckSuspendThread holds this loop while the transfer is paused.
                if (IsSkip) { break; }
                CheckSuspendThread();
                tracks.Add(item.Audiotrack);
            }
            //开始导出
            adToiTunesManager = new AdAudioToiTunes(_httpAduio);
            adToiTunesManager.TransferProgressEvent += new AdToiTunesBase.TransferProgressHandler(adToiTunesManager_TransferProgressEvent);
            adToiTunesManager.SingleTransferItemEvent += new AdToiTunesBase.SingleTransferItemHandler(adToiTunesManager_SingleTransferItemEvent);
            adToiTunesManager.ConvertProcessEvent += new AdToiTunesBase.ConvertProcessHandler(adToiTunesManager_ConvertProcessEvent);
            adToiTunesManager.ToiTunes(menuItemModel, tracks);
            adToiTunesManager.TransferProgressEvent -= adToiTunesManager_TransferProgressEvent;
            adToiTunesManager.SingleTransferItemEvent -= adToiTunesManager_SingleTransferItemEvent;
            adToiTunesManager.ConvertProcessEvent -= adToiTunesManager_ConvertProcessEvent;
            successCount = this.adToiTunesManager.successCount;
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to iTunes!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            adToiTunesManager = null;
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes end!", menuItemModel.MenuItemName));
        }

        /// <summary>
        /// The manager reports a fraction, which is scaled to a percentage: 0.25 becomes 25.
        /// </summary>
        private void adToiTunesManager_TransferProgressEvent(double process)
        {
            OnTransferProgressEvent(process * 100);
        }
        private void adToiTunesManager_SingleTransferItemEvent(string name)
        {
            OnTransferFileInfoEvent(name);
        }
        /// <summary>
        /// Divides a success count by the inherited totalCount, so 3 successes out of 12 yield
        /// 0.25.
        /// </summary>
        private void exportManager_TransferResultEvent(double successCount)
        {
            double process = successCount / totalCount;
            OnTransferProgressEvent(process);
        }
        private void exportManager_TransferFileInfoEvent(string FileName)
        {
            OnTransferFileInfoEvent(FileName);
        }
        private void adToiTunesManager_ConvertProcessEvent(short process)
        {
            OnConvertFileInfoEvent(process);
        }
        /// <summary>
        /// Hides the grid before showing the tiles, so both views are never visible at the same
        /// time.
        /// </summary>
        internal void SwitchMediaViewToTileViewMethod()
        {
            this.IsGridViewVisiable = Visibility.Hidden;
            this.IsTileViewVisiable = Visibility.Visible;

        }
        /// <summary>
        /// Exports the chosen tracks to a PC folder. It resets the counters, picks the destination,
        /// runs one blocking Export with progress, item and success handlers attached, then reports
        /// completion, records analytics events and logs the elapsed time.
        /// </summary>
        public override void ExportToPC(bool isAllExport)
        {
            isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            currCount = 0;
            totalCount = 0;
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc start!", menuItemModel.MenuItemName));

            this.OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            IEnumerable<AndroidAudioDataModel> exportItems = GetOperationItems(isAllExport);
            if (exportItems == null || exportItems.Count() == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("ExportItems is empty.");
                this.OnTransferProgressEvent(100);
                return;
            }
            List<HttpAudioModel> tracks = new List<HttpAudioModel>();
            foreach (var item in exportItems)
            {
                tracks.Add(item.Audiotrack);
            }

            ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.DataOperation,
            EventAction.Android_Export, DetailOp.Android_Music, menuItemModel.ItemCategory.ToString(), exportItems.Count());
            DateTime startTime = DateTime.Now;
            string filePath = "";
            // A drag export uses the first dropped path as the destination and clears the drag
            // flag. If no path results, the category's default export path from SingleTransfer is
            // used.
            if (IsDragExport)
            {
                IsDragExport = false;
                if (DropFilePathes.Length != 0) { filePath = DropFilePathes[0]; }
            }
            if (string.IsNullOrEmpty(filePath))
            {
                filePath = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);
            }

            // If _httpAduio is null, nothing is exported, but progress still reaches 100 and a
            // success count of zero is reported.
            if (_httpAduio != null)
            {
                _httpAduio.SingleTransferItemEvent += adAudio_SingleTransferItemEvent;
                _httpAduio.TransferProgressEvent += adAudio_TransferProgressEvent;
                // successCount grows through this handler as tracks finish, and it is what the
                // log, the analytics event and OnTransferCountEvent report afterwards.
                _httpAduio.SingleTransferSuccessEvent += communicateContact_SingleTransferSuccessEvent;
                string result = _httpAduio.Export(filePath, tracks);
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer android {0} result:{1}.", menuItemModel.MenuItemName, result));
                _httpAduio.SingleTransferItemEvent -= adAudio_SingleTransferItemEvent;
                _httpAduio.TransferProgressEvent -= adAudio_TransferProgressEvent;
                _httpAduio.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                // The communicator is disposed after the export, yet the same object stays in
                // _httpAduio and is used by later operations.
                _httpAduio.DisposeAndroidCommunicate();
            }

            this.OnTransferProgressEvent(100);
            DateTime endTime = DateTime.Now;//结束时间
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Success transfed {0} Android '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.DataOperation,
            EventAction.Android_Export_Complete, DetailOp.Android_Music, menuItemModel.ItemCategory.ToString(), successCount);
            OnTransferCountEvent(successCount, totalCount);
            this.RecoveryInitStatus();

            // Duration makes the difference positive whatever the subtraction order, so a start at
            // 10:00:00.0 and an end at 10:00:12.5 log 12.5 seconds.
            TimeSpan st = new TimeSpan(startTime.Ticks);
            TimeSpan et = new TimeSpan(endTime.Ticks);
            TimeSpan diff = st.Subtract(et).Duration();

            LogMessager.WriteInfo("Export Time:" + diff.TotalSeconds);
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc end!", menuItemModel.MenuItemName));
        }

        /// <summary>
        /// Mirror of the tile switch: hides the tiles first, then shows the grid.
        /// </summary>
        internal void SwitchMediaViewToGrieViewMethod()
        {
            this.IsTileViewVisiable = Visibility.Hidden;
            this.IsGridViewVisiable = Visibility.Visible;

        }

        public override void ImportToDevice()
        {

        }

        /// <summary>
        /// Counts the items in the current, possibly filtered, AudioList whose IsSelected is true.
        /// </summary>
        public override int GetSelectCount()
        {
            if (AudioList == null || AudioList.Count == 0) { return 0; }
            var selectedItems = AudioList.Where(m => m.IsSelected == true);
            if (selectedItems != null && selectedItems.Count() > 0) { return selectedItems.Count(); }
            return 0;
        }

        /// <summary>
        /// 获取同步到设备的音乐列表
        /// </summary>
        public List<string> GetToDeviceTracks(bool isAllItem, ref int exportCount)
        {
            // Exports the chosen tracks into ExportPath\Temp\<ItemCategory> and returns the path
            // of every file found there afterwards, for syncing to another device.
            List<string> iosMusics = new List<string>();
            string exportHsitoryPath = RecoverySingle.CreateInstence().ExportPath;
            string tempPath = "";
            // An empty ExportPath leaves tempPath empty, so nothing is exported and an empty list
            // is returned, although exportCount may still be set.
            if (!string.IsNullOrEmpty(exportHsitoryPath))
            {
                tempPath = Path.Combine(exportHsitoryPath, "Temp");
                tempPath = Path.Combine(tempPath, this.menuItemModel.ItemCategory.ToString());
                // The temp folder is emptied first, so the returned list contains only files
                // written by this run. It is then created if it does not exist.
                if (Directory.Exists(tempPath))
                {
                    ToolsHelperView.DeleteFolderFiles(tempPath);
                }
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
            }
            List<HttpAudioModel> trackList = new List<HttpAudioModel>();
            IEnumerable<AndroidAudioDataModel> exportItems = GetOperationItems(isAllItem);
            if (exportItems != null && exportItems.Count() > 0)
            {
                foreach (var item in exportItems)
                {
                    trackList.Add(item.Audiotrack);
                }
                // exportCount is only assigned when there are items, so with nothing to export the
                // caller's value is left unchanged.
                exportCount = trackList.Count;
            }
            if (!string.IsNullOrEmpty(tempPath) && Directory.Exists(tempPath))
            {
                if (_httpAduio != null)
                {
                    _httpAduio.SingleTransferItemEvent += new BaseHttpCommunicate.SingleTransferItemHandler(adAudio_SingleTransferItemEvent);
                    _httpAduio.TransferProgressEvent += new BaseHttpCommunicate.TransferProgressHandler(adAudio_TransferProgressEvent);
                    _httpAduio.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                    string result = _httpAduio.Export(tempPath, trackList);
                    // Two result codes produce a specific log line. Any other result gets no
                    // further handling here.
                    if (result == "0039") { LogMessager.WriteInfo("Disk space not enough"); }
                    else if (result == "0002") { LogMessager.WriteInfo("Device serianumber is null."); }
                    _httpAduio.SingleTransferItemEvent -= adAudio_SingleTransferItemEvent;
                    _httpAduio.TransferProgressEvent -= adAudio_TransferProgressEvent;
                    _httpAduio.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                    RecoveryInitStatus();
                    _httpAduio.DisposeAndroidCommunicate();
                }
                // Every file in the folder is returned, so the result reflects what actually
                // arrived rather than the requested track count.
                var iosMusicBackupPaths = Directory.GetFiles(tempPath);
                if (iosMusicBackupPaths != null && iosMusicBackupPaths.Length > 0)
                {
                    foreach (var tmblr in iosMusicBackupPaths)
                    {
                        iosMusics.Add(tmblr);
                    }
                }
            }
            LogMessager.WriteInfo(string.Format("Get android {0} data to device,data count:{1}", menuItemModel.MenuItemName, iosMusics.Count));
            return iosMusics;
        }

        /// <summary>
        /// 获取到设备的跳过统计
        /// </summary>
        public void GetToDeviceSkipTracks(bool isAllItem)
        {
            // Records the Title of each item that would have been sent as skipped.
            // GetOperationItems also updates totalCount and totalSize and applies the free-version
            // limit.
            IEnumerable<AndroidAudioDataModel> exportItems = GetOperationItems(isAllItem);
            if (exportItems != null && exportItems.Count() > 0)
            {
                foreach (var item in exportItems)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(item.Title);
                }
            }
        }

        /// <summary>
        /// Collects tracks from all or only the selected items without the free-version cap or the
        /// counter updates that GetOperationItems applies. Delete uses this result.
        /// </summary>
        public List<HttpAudioModel> GetADData(bool isAllItem)
        {
            List<HttpAudioModel> trackList = new List<HttpAudioModel>();
            IEnumerable<AndroidAudioDataModel> exportItems = null;
            if (isAllItem)
            {
                exportItems = AudioList;
            }
            else
            {
                exportItems = AudioList.Where(m => m.IsSelected == true);
            }
            if (exportItems != null && exportItems.Count() > 0)
            {
                foreach (var item in exportItems)
                {
                    trackList.Add(item.Audiotrack);
                }
            }
            return trackList;
        }

        /// <summary>
        /// Shared by export, the device transfer and delete: each successful batch adds its count
        /// to the inherited successCount.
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
            this.OnTransferFileInfoEvent(itemName);
        }

        private void adAudio_TransferProgressEvent(double progress)
        {
            this.OnTransferProgressEvent(progress);
        }

        /// <summary>
        /// Chooses all items or only the selected ones, caps the result at FreeItems when the
        /// software is not registered, and sets totalCount and totalSize from it. For example,
        /// unregistered with FreeItems 20 and 35 selected, the first 20 in list order are returned
        /// and IsExceedLimit becomes true. An empty result returns null.
        /// </summary>
        private IEnumerable<AndroidAudioDataModel> GetOperationItems(bool isAllItem)
        {
            List<AndroidAudioDataModel> exportItems = null;
            if (isAllItem)
            {
                //免费版受限制
                if (!SoftwareInfo.IsRegister)
                {
                    var programVaildTools =ProgramValidTools.getInstance();
                    if (AudioList.Count > programVaildTools.FreeItems)
                    {       
                        programVaildTools.IsExceedLimit=true;
                        exportItems = AudioList.ToList().GetRange(0, programVaildTools.FreeItems);
                    }
                    else
                    {
                        exportItems = AudioList.ToList();
                    }
                }
                else
                {
                    exportItems = AudioList.ToList();
                }
            }
            else
            {
                List<AndroidAudioDataModel> filterItems = AudioList.Where(m => m.IsSelected == true).ToList();
                if (filterItems != null)
                {
                    if (!SoftwareInfo.IsRegister)
                    {
                        var programVaildTools =ProgramValidTools.getInstance();
                        if (filterItems.Count() > programVaildTools.FreeItems)
                        {
                            programVaildTools.IsExceedLimit=true;
                            exportItems = filterItems.GetRange(0,programVaildTools.FreeItems);
                        }
                        else
                        {
                            exportItems = filterItems;
                        }
                    }
                    else
                    {
                        exportItems = filterItems;
                    }
                }
            }
            if (exportItems != null && exportItems.Count() > 0)
            {
                totalCount = exportItems.Count();
                // totalSize is the sum of Size over the returned items and is logged together with
                // the count.
                totalSize = exportItems.Sum(t => t.Size);
                ToolsHelper.SysLog.LogMessager.WriteInfo("Android music Total Size:" + totalSize + " Total Count:" + totalCount);
                return exportItems;
            }
            return null;
        }
        #endregion

        #region 传输数据
        /// <summary>
        /// Imports PC audio files into the device. It optionally erases the device first, filters
        /// out duplicates and .m4p files, converts the remaining files, then runs one blocking
        /// Import. A null or empty list does nothing.
        /// </summary>
        public void AndroidDataToAndroidDevice(List<string> importData)
        {
            if (importData != null && importData.Count() > 0)
            {
                // When cloning, the device's music is erased before anything else, and the list
                // loaded earlier is dropped so duplicate detection does not compare against it.
                if (ProgramCaches.getInstence().IsCloneAndroidDevice) { _httpAduio.EraseDevice(); data = null; }

                MediaTypeDll MI = new MediaTypeDll();
                List<string> filterFilePathes = new List<string>();
                foreach (string item in importData)
                {
                    var existItem = CheckIsAlreadyExist(item, MI);
                    FileInfo file = new FileInfo(item);
                    // .m4p files are dropped together with duplicates and are recorded with the
                    // same existed-skip reason.
                    if (existItem == null && !file.Extension.ToLower().EndsWith(".m4p"))
                    {
                        filterFilePathes.Add(item);
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(Path.GetFileName(item), "MSG_TranResult_Skiped_Existed");
                    }
                }
                if (MI != null) { MI.Close(); }
                //转换
                iTunesConvertToAndroid iTunesConvertTool = iTunesConvertToAndroid.GetInstance(false);
                // The converter singleton receives the filtered list. After ConvertFile, the same
                // property is read back as the list of paths to import.
                iTunesConvertTool.needConvertFileList = filterFilePathes;
                iTunesConvertTool.ConvertFileNameEvent += new iTunesConvertToAndroid.ConvertFileNameHandle(ConvertFileNameEvent);
                iTunesConvertTool.ConvertProgressEvent += new iTunesConvertToAndroid.ConvertProgressHandle(ConvertProgressEvent);
                iTunesConvertTool.ConvertFile();
                iTunesConvertTool.ConvertFileNameEvent -= ConvertFileNameEvent;
                iTunesConvertTool.ConvertProgressEvent -= ConvertProgressEvent;


                filterFilePathes = iTunesConvertTool.needConvertFileList;

                // 装换完毕，开始导入数据
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("AndroidDataToAndroidDevice method,Start Import {0},Count:{1}", menuItemModel.MenuItemName, importData.Count()));
                _httpAduio.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(ad_SingleTransferSuccessEvent);
                _httpAduio.SingleTransferItemEvent += new BaseHttpCommunicate.SingleTransferItemHandler(ad_SingleTransferItemEvent);
                _httpAduio.TransferProgressEvent += new BaseHttpCommunicate.TransferProgressHandler(ad_TransferProgressEvent);
                // With IsDistinctSelect set, Distinct is called on the communicator before Import.
                if (ProgramCaches.getInstence().IsDistinctSelect) { _httpAduio.Distinct(); }
                _httpAduio.Import(filterFilePathes);
                _httpAduio.SingleTransferSuccessEvent -= ad_SingleTransferSuccessEvent;
                _httpAduio.SingleTransferItemEvent -= ad_SingleTransferItemEvent;
                _httpAduio.TransferProgressEvent -= ad_TransferProgressEvent;
                RecoveryInitStatus();
                _httpAduio.DisposeAndroidCommunicate();
                // The converter's temporary files are deleted only after the import has finished
                // with them.
                iTunesConvertTool.DeleteTempFile();
            }
        }
        /// <summary>
        /// Shows the current file name from ConvertFileNameEvent followed by the percentage, for
        /// example the name with " (42%)" appended.
        /// </summary>
        private void ConvertProgressEvent(double progress)
        {
            this.OnTransferFileInfoEvent(string.Format(LanguageResManager.GetResourceValue("ImportSync_id_13"), currConvertFileName) + " (" + progress + "%)");
        }
        private void ConvertFileNameEvent(string fileName)
        {
            currConvertFileName = fileName;
            this.OnTransferFileInfoEvent(string.Format(LanguageResManager.GetResourceValue("ImportSync_id_13"), fileName));
        }
        private void ad_TransferProgressEvent(double progress)
        {
        }

        private void ad_SingleTransferItemEvent(string itemName)
        {
            this.OnTransferFileInfoEvent(itemName);
        }

        /// <summary>
        /// Import results go to OnImportResultEvent instead of successCount, unlike the export and
        /// delete handlers.
        /// </summary>
        private void ad_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            OnImportResultEvent(isSucess, count);
        }

        #endregion
        /// <summary>
        /// A file counts as already present when a loaded track has the same title as the file name
        /// without extension, a time whose string equals the file's Duration field, the same album
        /// and the same singer. For example, Song.mp3 with Duration 215000 matches a track titled
        /// Song with time 215000. Any other outcome returns null.
        /// </summary>
        private HttpAudioModel CheckIsAlreadyExist(string item, MediaTypeDll MI)
        {
            HttpAudioModel existAudio = null;
            if (File.Exists(item)) { MI.Open(item); }
            string fileName = Tools.TryGetFileNameWithoutExtension(item);
            string duration = "";
            try
            {
                // A failed Duration read leaves the duration empty, and then only a track whose
                // time prints as an empty string could match.
                duration = MI.Get(StreamKind.General, 0, "Duration");
            }
            catch
            {
            }
            string albumName = "<unknown>";
            try
            {
                albumName = MI.Get(StreamKind.General, 0, "Album");
                // A missing or unreadable album becomes "<unknown>", so it matches tracks whose
                // album is stored as "<unknown>".
                if (string.IsNullOrEmpty(albumName)) { albumName = "<unknown>"; }
            }
            catch
            {
                albumName = "<unknown>";
            }
            string artistName = "<unknown>";
            try
            {
                // The album performer is tried first and Performer second. If both are empty or
                // the read throws, the artist becomes "<unknown>".
                artistName = MI.Get(StreamKind.General, 0, "Album/Performer");
                {
                    if (string.IsNullOrEmpty(artistName)) { artistName = MI.Get(StreamKind.General, 0, "Performer"); }
                }
                if (string.IsNullOrEmpty(artistName)) { artistName = "<unknown>"; }
            }
            catch
            {
                artistName = "<unknown>";
            }

            // With data null or empty, for example after a clone erase, no file is treated as
            // existing.
            if (data != null && data.Count > 0)
            {
                existAudio = data.Find(m => (m.title == fileName) && (m.time.ToString() == duration) && (m.album == albumName) && (m.singer == artistName));
            }

            return existAudio;
        }

        #region 搜索
        /// <summary>
        /// Repeating the previous search text returns false without doing anything. The first
        /// search snapshots the full list into CachesAudioList. Empty text restores the snapshot
        /// and ends the search. Other text shows the items whose title, singer or album contain it.
        /// </summary>
        public override bool SearchData(string searchContent)
        {
            if (searchContent == lastSearchData) { return false; }

            lastSearchData = searchContent;
            if (CachesAudioList == null)
            {
                CachesAudioList = AudioList.ToList();
            }

            if (Application.Current == null) { return false; }

            //为空时，显示所有的内容
            if (string.IsNullOrEmpty(searchContent) && CachesAudioList != null && CachesAudioList.Count > 0)
            {
                foreach (var item in CachesAudioList)
                {
                    // Selection is copied to IsSearchSelected before the Clear and written back
                    // after each Add, so it survives the list being emptied and refilled.
                    item.IsSearchSelected = item.IsSelected;
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    AudioList.Clear();
                    foreach (var item in CachesAudioList)
                    {
                        item.IsSelected = item.IsSearchSelected;
                        AudioList.Add(item);
                    }
                    CachesAudioList = null;
                }));
                // Read after the Invoke has completed, so the count reflects the restored list.
                if (AudioList.Count > 0)
                {
                    IsHasData = Visibility.Collapsed;
                }
                else
                {
                    IsHasData = Visibility.Visible;
                }
                return true;
            }
            // Title, singer and album are lowercased with spaces removed, and so is searchContent:
            // "abbey" and "Abbey" both match album "Abbey Road".
            searchContent = searchContent.ToLower().Replace(" ", "");
            List<AndroidAudioDataModel> contactVMList = CachesAudioList.FindAll(b => b.Title.ToLower().Replace(" ", "").Contains(searchContent)
                        ||
                        b.Singer.ToLower().Replace(" ", "").Contains(searchContent)
                        || b.Album.ToLower().Replace(" ", "").Contains(searchContent));



            if (contactVMList != null && contactVMList.Count > 0)
            {
                IsHasData = Visibility.Collapsed;
                foreach (var item in contactVMList)
                {
                    // The same copy-and-restore of IsSelected keeps the selection of matched items
                    // while the list is refilled with only the matches.
                    item.IsSearchSelected = item.IsSelected;
                }
   
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        AudioList.Clear();
                        foreach (var item in contactVMList)
                        {
                            item.IsSelected = item.IsSearchSelected;
                            AudioList.Add(item);
                        }
                    }));
                }
            }
            else
            {
                // No match empties the list and shows the empty state. The snapshot is kept, so
                // clearing the search restores everything.
                IsHasData = Visibility.Visible;
                AudioList.Clear();
            }
            // Returns true only when something is now displayed.
            if (AudioList != null && AudioList.Count > 0) { return true; }
            return false;
        }

        public override void PreViewData()
        {
            
        }

        #endregion


        #region 刷新,删除
        /// <summary>
        /// Ignored while a load is in progress. The flag is set here and cleared in InitMusicData's
        /// finally block. The extra thread only starts InitMusicData, which runs the load on its
        /// own thread.
        /// </summary>
        public void Refresh()
        {
            if (IsRefreshData) { return; }
            IsRefreshData = true;
            new Thread(new ThreadStart(() =>
            {
                InitMusicData();
            })) { Name = "AndroidMusicRefreshThread" }.Start();
        }


        /// <summary>
        /// Returns true in every branch. With a selection, it asks for confirmation, using the
        /// singular message for exactly one track, then opens the progress window whose loaded
        /// event performs the deletion. Without a selection, it shows the no-data message when the
        /// list is empty and the select-something message otherwise.
        /// </summary>
        public bool Delete()
        {
            this.ARMusicDeleted = this.GetADData(false);
            if (ARMusicDeleted != null && ARMusicDeleted.Count > 0)
            {
                string strMsg = "";
                if (ARMusicDeleted.Count == 1)
                {
                    strMsg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    strMsg = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }
                if (ToolsHelperView.OpenConfirmWindow(strMsg, ButtonType.YesNO, false, "", ImageType.Alert))
                {
                    //显示删除框
                    this.successCount = 0;
                    ProgramCaches.getInstence();
                    deleteWindow = new DeleteProgressWindow();
                    strMsg = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                    this.SetDeleteTip(strMsg);
                    deleteWindow.LoadSucessEvent += deleteWindow_LoadSucessEvent;
                    ToolsHelperView.OpenTipsWindow(deleteWindow, "");
                }
                return true;
            }
            else if (this.IsHasData == Visibility.Visible)
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_COM_delete"), ToolsHelperView.MatchNoDataItemName(menuItemModel.ItemCategory)), ButtonType.Ok, false, "", ImageType.Alert);
                return true;
            }
            else
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                return true;
            }
        }

        /// <summary>
        /// Deletes on its own thread once the progress window has loaded. Each per-track event
        /// removes that id from the lists through RemoveCollection. Afterwards it shows the
        /// completion count, clears the search, updates the statistics and the empty state, and
        /// refreshes the select-all checkbox.
        /// </summary>
        private void deleteWindow_LoadSucessEvent()
        {
            if (ARMusicDeleted != null && ARMusicDeleted.Count > 0)
            {

                new Thread(new ThreadStart(() => //单开线程删除
                {
                    _httpAduio.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(communicateContact_SingleTransferSuccessEvent);
                    _httpAduio.SingleDeleteADTrackEvent += new BaseHttpCommunicate.SingleDeleteADTrackHandler(_adAduio_SingleDeleteADTrackEvent);
                    _httpAduio.Delete(ARMusicDeleted);
                    _httpAduio.SingleTransferSuccessEvent -= communicateContact_SingleTransferSuccessEvent;
                    _httpAduio.SingleDeleteADTrackEvent -= _adAduio_SingleDeleteADTrackEvent;
                    string showMsg = LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete");
                    SetDeleteTip(showMsg, true);
                    ARMusicDeleted = null;
                    ClearSearch(true);
                    StatisticalData();

                    if (AudioList != null && AudioList.Count > 0)
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                    if (System.Windows.Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (viewControl != null && viewControl._baseCheck != null)
                            {
                                viewControl.CheckSelactAllState();
                            }
                        }));
                    }
                })) { Name = "delete_Music_thread" }.Start();
                return;
            }
            // With nothing to delete, the progress window is simply closed.
            if (deleteWindow != null) { deleteWindow.Close(); }
        }
        private void _adAduio_SingleDeleteADTrackEvent(string id)
        {
            RemoveCollection(id);
        }

        /// <summary>
        /// Uses BeginInvoke, so the caller does not wait for the window to update. On success, the
        /// progress area is hidden and successCount is shown, with the singular text for 0 or 1 and
        /// the plural text for larger counts such as 5.
        /// </summary>
        private void SetDeleteTip(string message, bool isSucess = false)
        {
            if (Application.Current == null) { return; }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (deleteWindow != null)
                {
                    deleteWindow.deleteTip.HorizontalAlignment = HorizontalAlignment.Center;
                    deleteWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        deleteWindow.progressBorder.Visibility = Visibility.Hidden;
                        deleteWindow.sucessMsg.Visibility = Visibility.Visible;
                        if (successCount <= 1)
                        {
                            deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description"), successCount);
                        }
                        else
                        {
                            deleteWindow.sucessMsg.Text = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete_Description_ComPlex"), successCount);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Removes every entry with the given id from data, AudioList and the search snapshot on
        /// the UI thread. AudioList is only pruned when data still holds tracks.
        /// </summary>
        private void RemoveCollection(string vID)
        {
            if (Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (data != null && data.Count >= 1)
                    {
                        for (int i = 0; i < data.Count(); i++)
                        {
                            if (data[i].id == vID)
                            {
                                data.RemoveAt(i);
                            }
                        }
                        for (int i = 0; i < AudioList.Count; i++)
                        {
                            if (AudioList[i].Id == vID)
                            {
                                AudioList.RemoveAt(i);
                            }
                        }
                    }
                    if (CachesAudioList != null && CachesAudioList.Count > 0)
                    {
                        for (int i = 0; i < CachesAudioList.Count; i++)
                        {
                            if (CachesAudioList[i].Id == vID)
                            {
                                CachesAudioList.RemoveAt(i);
                            }
                        }
                    }
                }));
            }
        }



        #endregion

        #region 统计
        /// <summary>
        /// The local totalCount and totalSize hide the inherited fields, so refreshing the
        /// statistics never disturbs the counters of a transfer in progress.
        /// </summary>
        private void StatisticalData()
        {
            //当前页面显示数据
            this.ItemName = menuItemModel.MenuItemName;
            int totalCount = 0;
            long totalSize = 0;
            if (AudioList != null && AudioList.Count > 0)
            {
                totalCount = AudioList.Count;
                totalSize = AudioList.Sum(t => t.Size);
            }
            StatisticalDatas(totalCount, totalSize);
        }
        #endregion

        #region Move
        public override void MoveToIOSDevice(bool isAll)
        {
        }
        #endregion

        #region 命令
        /// <summary>
        /// Restarts first, so a paused transfer is released and can observe the skip, then sets
        /// IsSkip and forwards the skip to the communicator.
        /// </summary>
        public override void SkipCommand()
        {
            ReStartCommand();
            IsSkip = true;
            if (_httpAduio != null) { _httpAduio.SkipCommand(); }
        }
        /// <summary>
        /// Sets IsSuspend, which CheckSuspendThread honours during item collection, and pauses the
        /// communicator.
        /// </summary>
        public override void PauseCommand()
        {
            IsSuspend = true;
            if (_httpAduio != null) { _httpAduio.PauseCommand(); }
        }

        /// <summary>
        /// Clears IsSuspend, signals the inherited autoReset event if present, and resumes the
        /// communicator.
        /// </summary>
        public override void ReStartCommand()
        {
            IsSuspend = false;
            if (autoReset != null) { autoReset.Set(); }
            if (_httpAduio != null) { _httpAduio.StartCommand(); }
        }
        /// <summary>
        /// Records every item currently in AudioList as skipped by Name. During a search this is
        /// only the filtered subset.
        /// </summary>
        public override void WriteSkipItem()
        {
            if (AudioList != null && AudioList.Count > 0)
            {
                foreach (AndroidAudioDataModel item in AudioList)
                {
                    ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(item.Name);
                }
            }
        }
        #endregion

        /// <summary>
        /// 重置控件尺寸
        /// </summary>
        /// <param name="width"></param>
        public void ResetSize(double width)
        {
            // Fits as many 174-wide columns as possible and spreads the leftover width evenly,
            // rounded down to an even number. For width 800: 4 columns, (800 - 696) / 4 = 26, so
            // items become 200 by 244 with 176 by 176 photos. For width 750 the extra is 13,
            // reduced to 12. A width below 174 gives 0 columns and the integer division throws
            // DivideByZeroException.
            int contentCount = (int)(width / defaultPhotoItemWidth);//计算多少列
            int addWith = (((int)width - (int)(contentCount * defaultPhotoItemWidth)) / contentCount);//计算出要增加的宽度
            if (addWith % 2 != 0) { addWith--; }
            PhotoItemWidth = defaultPhotoItemWidth + addWith;
            PhotoItemHeight = defaultPhotoItemHeight + addWith;
            PhotoWidth = defaultPhotoWidth + addWith;
            PhotoHeight = defaultPhotoHeight + addWith;
        }
    }
}
