/*
 * Loads the video list from a connected Android device over HTTP, shows it with thumbnails, and
 * drives adding, deleting, searching and exporting those videos. Loading runs on a background
 * thread that fills the shared data list, then fills the bound VideoList on the UI dispatcher. It
 * then pushes the first items onto a stack that one worker thread drains to download artwork.
 * Adds, deletes and the iTunes, PC and device exports all use the HttpVideo instance created by
 * the first load, subscribing to its events only for the length of one call. Searching swaps
 * VideoList for filtered copies of CacheVideoList, so deletes must update both collections.
 */
using SqliteDAO.Utility;
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Communicate.Video;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using AndroidTransfer.View.ViewControl.AndroidControl.DetailControl;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.View.WindowView.Dialog;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.iTunes;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailInterface;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using SyncLibrary.Converter.ConvertTools;
using SyncLibrary.Converter.MediaInfo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using ToolsHelper.GoogleTracing;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.MediaInfo;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel
{
    /// <summary>
    /// View model for the Android video detail page; it also implements the refresh and delete
    /// contract that the page's toolbar calls through IRefreshAndDel.
    /// </summary>
    public class ARVideoViewModel : DetailManagerBase, IRefreshAndDel
    {
        /// <summary>
        /// Created lazily by the first LoadVideoTracks call and also stored in arCommunicate; every
        /// later query, export, import and delete goes through this one instance, so most
        /// operations assume a load has already run.
        /// </summary>
        public HttpVideo _httpVideo;
        /// <summary>
        /// Album list from the last load; each album's id and count decide which video pages are
        /// requested.
        /// </summary>
        private List<HttpVideoAlbumModel> _dataAlbum;
        /// <summary>
        /// Flattened list of every video from every album, as reported by the device.
        /// CheckIsAlreadyExist searches it for duplicates and RemoveCollection removes deleted ids
        /// from it, so it must stay in step with VideoList.
        /// </summary>
        private List<HttpVideoModel> data;

        /// <summary>
        /// Guards _stackUrl, which both the UI thread (through LoadArtWork and StopLoadImageThread)
        /// and the thumbnail worker thread change. Being static, the lock is shared by every
        /// instance of this class.
        /// </summary>
        private static readonly object thumbnailUrlLock = new object();
        /// <summary>
        /// Guards _isLoop so the worker thread sees a stop request made from another thread.
        /// </summary>
        private static readonly object isLoopLock = new object();

        /// <summary>
        /// Set by the view; InitVideoData and the delete thread use it to refresh the select-all
        /// checkbox once the list changes.
        /// </summary>
        public ARVideoControl viewControl = null;
        /// <summary>
        /// Full list saved when a search starts; null means no search is active. SearchData fills
        /// it, and a load, a cleared search or a delete sets it back to null.
        /// </summary>
        public List<AndroidVideoDataModel> CacheVideoList = null;
        #region Property
        /// <summary>
        /// Width of one tile item, raised above its default by ResetSize when the panel is wider.
        /// </summary>
        private double _photoItemWidth = 174;
        public double PhotoItemWidth
        {
            get { return _photoItemWidth; }
            set
            {
                _photoItemWidth = value;
                OnPropertyChanged("PhotoItemWidth");
            }
        }

        /// <summary>
        /// Height of one tile item, changed together with the width by ResetSize.
        /// </summary>
        private double _photoItemHeight = 218;
        public double PhotoItemHeight
        {
            get { return _photoItemHeight; }
            set
            {
                _photoItemHeight = value;
                OnPropertyChanged("PhotoItemHeight");
            }
        }

        /// <summary>
        /// Width of the thumbnail image inside a tile.
        /// </summary>
        private double _photoWidth = 150;
        public double PhotoWidth
        {
            get { return _photoWidth; }
            set
            {
                _photoWidth = value;
                OnPropertyChanged("PhotoWidth");
            }
        }

        /// <summary>
        /// Height of the thumbnail image inside a tile.
        /// </summary>
        private double _photoHeight = 150;
        public double PhotoHeight
        {
            get { return _photoHeight; }
            set
            {
                _photoHeight = value;
                OnPropertyChanged("PhotoHeight");
            }
        }

        /// <summary>
        /// Base sizes that ResetSize adds the spare padding to; they never change, so repeated
        /// resizes do not pile up.
        /// </summary>
        private double defaultPhotoItemWidth = 174;
        private double defaultPhotoItemHeight = 218;
        private double defaultPhotoWidth = 150;
        private double defaultPhotoHeight = 150;


        /// <summary>
        /// Collection bound to the list and tile views. It must only be changed on the UI thread,
        /// which is why loads, searches and deletes go through the dispatcher.
        /// </summary>
        ObservableCollection<AndroidVideoDataModel> videoList = new ObservableCollection<AndroidVideoDataModel>();
        /// <summary>
        /// Media List
        /// </summary>
        public ObservableCollection<AndroidVideoDataModel> VideoList
        {
            get { return videoList; }
            set { videoList = value; }
        }

        //GridView visible
        Visibility isGridViewVisiable = Visibility.Hidden;
        /// <summary>
        /// The grid view starts Hidden, while the tile view field below starts at the enum default
        /// Visible, so the page opens in tile view.
        /// </summary>
        public Visibility IsGridViewVisiable
        {
            get { return isGridViewVisiable; }
            set
            {
                isGridViewVisiable = value;
                OnPropertyChanged("IsGridViewVisiable");
            }
        }
        
        //TileView visible
        private Visibility isTileViewVisiable;
        /// <summary>
        /// Always set in the opposite state to IsGridViewVisiable by the two Switch methods.
        /// </summary>
        public Visibility IsTileViewVisiable
        {
            get { return isTileViewVisiable; }
            set
            {
                isTileViewVisiable = value;
                OnPropertyChanged("IsTileViewVisiable");
            }
        }
        #endregion Property

        /// <summary>
        /// Wakes the thumbnail worker when new items are queued. Being an AutoResetEvent, a Set
        /// that comes while the worker is still busy stays signalled, so the worker's next WaitOne
        /// returns at once and the new items are not missed.
        /// </summary>
        AutoResetEvent mEvent = new AutoResetEvent(false);
        /// <summary>
        /// The single thumbnail worker; null means none is running, and LoadArtWork then starts
        /// one.
        /// </summary>
        Thread _loadThumnailThread = null;
        /// <summary>
        /// Pending thumbnail requests. It is a stack so the batch pushed last (the items most
        /// recently brought into view) is fetched first.
        /// </summary>
        Stack<AndroidVideoDataModel> _stackUrl = new Stack<AndroidVideoDataModel>();
        /// <summary>
        /// Loop flag for the worker; read and written only through IsLoop so the lock is taken.
        /// </summary>
        bool _isLoop = true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="menuItem">menu item</param>
        public ARVideoViewModel(MenuItemModel menuItem) : base(menuItem)
        {
            // Shows the empty-data panel first, so the page has something to display while the
            // background load started next is running.
            CreateNoDataControl();//display no data plane
            InitVideoData();
        }

        #region Load Android Video Data
        /// <summary>
        /// Get Track File and Init Data.
        /// </summary>
        public void InitVideoData()
        {
            // The whole load runs off the UI thread because the HTTP queries block. The finally
            // block still updates the counts and re-enables the buttons when the load throws, so
            // the page never stays in the loading state.
            Thread thread = new Thread(() =>
            {
                try
                {
                    UpdateLoadDataProgress();
                    LoadVideoTracks();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Load Android Video exception:" + ex.Message);
                }
                finally
                {
                    // The menu badge count comes from whatever ended up in VideoList, so a failed
                    // load shows zero and the no-data panel.
                    menuItemModel.CountNumber = VideoList != null ? VideoList.Count : 0;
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
                    // Clearing IsRefreshData here is what lets Refresh start another load; Refresh
                    // sets it and returns at once while it is true.
                    IsRefreshData = false;

                    menuItemModel.IsBtnEnabled = true;
                    if (App.Current != null)
                    {
                        // The select-all checkbox is part of the view, so it is refreshed through
                        // the dispatcher once the list is final.
                        App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (viewControl != null && viewControl._baseCheck != null)
                            {
                                viewControl.CheckSelectAllState();
                            }
                        }));
                    }
                }
            });
            thread.Name = "VideoThread";
            thread.Start();
        }
        /// <summary>
        /// Runs on the load thread: clears the old list on the UI thread, asks the device for its
        /// albums, then asks for each album's videos and merges them into data. After that it
        /// builds the bound items on the UI thread and queues the first thumbnails.
        /// </summary>
        private void LoadVideoTracks()
        {
            IsDataLoading = Visibility.Visible;
            SetDetailToolsBtnEnable(false);
            // The HttpVideo is built only once, from the menu item's IP address and port, and
            // reused by every later refresh.
            if (_httpVideo == null)
            {
                _httpVideo = new HttpVideo(menuItemModel.IPAddressPort);
                arCommunicate = _httpVideo;
            }
            // With no WPF application (for example during shutdown) there is no dispatcher to
            // update the list, so the load stops here.
            if (App.Current == null)
            {
                return;
            }
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Clearing on the dispatcher keeps the bound collection off the worker thread;
                // dropping CacheVideoList ends any search that was active before the reload.
                if (VideoList != null && VideoList.Count > 0)
                {
                    VideoList.Clear();
                }
                CacheVideoList = null;
            }));

            _dataAlbum = _httpVideo.Query<List<HttpVideoAlbumModel>>();
            if (_dataAlbum != null && _dataAlbum.Count >= 1)
            {
                data = new List<HttpVideoModel>();
                foreach (HttpVideoAlbumModel model in _dataAlbum)
                {
                    // One request per album, passing the album id, 0 and the album's count. A null
                    // page is skipped, so one failing album does not stop the others from loading.
                    List<HttpVideoModel> temp = _httpVideo.QueryList<List<HttpVideoModel>>(model.albumId, 0, model.count);
                    if (temp != null)
                    {
                        data.AddRange(temp);
                    }
                }
                if (App.Current == null)
                {
                    return;
                }
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (HttpVideoModel item in data)
                    {
                        AndroidVideoDataModel videoVM = new AndroidVideoDataModel(item);
                        // Time is divided by 1000 before formatting; for example a Time of 95000
                        // passes 95 to GetTimeString.
                        videoVM.BindTime = ToolsHelperView.GetTimeString(Convert.ToInt64(videoVM.Time / 1000));
                        VideoList.Add(videoVM);
                    }
                    if (VideoList != null && VideoList.Count > 0)
                    {
                        // Requests left over from an earlier load point at items that are no
                        // longer in the list, so they are dropped before the new batch is queued.
                        lock (thumbnailUrlLock)
                        {
                            if (_stackUrl != null && _stackUrl.Count > 0)
                            {
                                _stackUrl.Clear();
                            }

                        }
                        // Only the first ten items are queued here; with 4 videos the batch is all
                        // 4, with 25 it is the first 10. The view queues more through LoadArtWork
                        // as it scrolls.
                        int batchCount = VideoList.Count >= 10 ? 10 : VideoList.Count;
                        List<AndroidVideoDataModel> panelPhotoVM = VideoList.Take(batchCount).ToList();
                        LoadArtWork(panelPhotoVM);
                    }
                    //Update statistical data
                    StatisticalData();
                }));

            }
        }

        /// <summary>
        /// loop
        /// </summary>
        public bool IsLoop
        {
            // Read by the worker on each pass and written by LoadArtWork and StopLoadImageThread
            // on other threads.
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
        /// <summary>
        /// Network request thumbnail image
        /// </summary>
        public void LoadArtWork(List<AndroidVideoDataModel> panelPhotoVM)
        {
            // Queues a batch of items for thumbnail download and makes sure the worker is running.
            // Queued items beyond the newest ten are dropped first, so the queue stays short while
            // the user scrolls quickly.
            if (panelPhotoVM != null && panelPhotoVM.Count > 0)
            {
                lock (thumbnailUrlLock)
                {
                    // Keeps only the ten entries nearest the top. Popping ten into tempStack
                    // reverses them, and building a Stack from tempStack reverses them again, so
                    // the kept items keep their order and the older ones below them are dropped.
                    if (_stackUrl.Count > 10)
                    {
                        //Get last 10 records from stack
                        Stack<AndroidVideoDataModel> tempStack = new Stack<AndroidVideoDataModel>();
                        for (int i = 0; i < 10; i++)
                        {
                            tempStack.Push(_stackUrl.Pop());
                        }
                        _stackUrl = new Stack<AndroidVideoDataModel>(tempStack);
                    }
                    //batch push data into the stack
                    for (int i = panelPhotoVM.Count - 1; i > -1; i--)
                    {
                        _stackUrl.Push(panelPhotoVM[i]);
                    }
                }
                // No worker yet, or StopLoadImageThread has dropped it: set the loop flag first,
                // because a worker started with IsLoop false would end at once.
                if (_loadThumnailThread == null)
                {
                    IsLoop = true;
                    GetArtWorkFromAPK();//Get the picture information from the network and start the thread.
                }
                else
                {
                    mEvent.Set();//thread arrived in block status and wake up
                }
            }
        }

        /// <summary>
        /// Starts the one worker, which pops one request at a time under the lock and downloads
        /// artwork only for items not yet loaded. It converts the bytes into an image on the UI
        /// thread, and when the stack is empty it waits on mEvent. It ends only when IsLoop is
        /// false at one of its checks.
        /// </summary>
        private void GetArtWorkFromAPK()
        {
            if (_loadThumnailThread == null)
            {
                _loadThumnailThread = new Thread(() =>
                {
                    while (IsLoop)
                    {
                        // Inner loop drains the stack; breaking out with an empty stack leads to
                        // the wait below instead of busy polling.
                        while (IsLoop)//Get data 
                        {
                            AndroidVideoDataModel panelVideoVM = null;
                            lock (thumbnailUrlLock)
                            {
                                if (_stackUrl.Count > 0)
                                {
                                    panelVideoVM = _stackUrl.Pop();
                                }
                            }
                            if (panelVideoVM == null)
                            {
                                break;
                            }
                            // Items that already have artwork are skipped, so an item pushed again
                            // after scrolling back does not cost another request.
                            if (!panelVideoVM.IsDownloadSuccess)
                            {
                                panelVideoVM.ImageData = _httpVideo.QueryVideoArtWork(panelVideoVM._apkVideoModel);//Get the image data from the network
                                // Buffers of four bytes or fewer are ignored and the item stays
                                // marked as not downloaded, so it is requested again the next time
                                // it is queued.
                                if (panelVideoVM.ImageData != null && panelVideoVM.ImageData.Length > 4)
                                {
                                    //Setting the value attribute causes the binding object to notify the interface update
                                    App.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        // The image is built on the dispatcher because a
                                        // BitmapSource made on the worker thread would belong to
                                        // that thread and could not be shown by the UI.
                                        BitmapSource bitMapSource = ImageHelper.GetBitMapSource(panelVideoVM.ImageData, 216);//byte[] to BitmapSource
                                        if (bitMapSource != null)
                                        {
                                            // Setting null before the new image means the property
                                            // changes twice, so the binding is told of a change
                                            // even when the old value was the same object.
                                            panelVideoVM.VideoArtworkImage = null;
                                            panelVideoVM.VideoArtworkImage = bitMapSource;
                                            panelVideoVM.IsDownloadSuccess = true;
                                            // Once the image exists the raw bytes are released so
                                            // large thumbnails are not held twice.
                                            panelVideoVM.ImageData = null;
                                        }
                                    }));
                                }
                            }
                        }
                        // Blocks until LoadArtWork or StopLoadImageThread calls Set; the outer
                        // loop then checks IsLoop again.
                        mEvent.WaitOne();
                    }
                });
                _loadThumnailThread.Name = "GetAudioArtWorkThread";
                _loadThumnailThread.Start();
            }
        }
        /// <summary>
        /// stop thread
        /// </summary>
        public void StopLoadImageThread()
        {
            IsLoop = false;
            mEvent.Set();
            lock (thumbnailUrlLock)
            {
                // Pending requests are dropped so a worker still in its inner loop finds the stack
                // empty and stops fetching.
                if (_stackUrl != null && _stackUrl.Count > 0)
                {
                    _stackUrl.Clear();
                }
            }
            _loadThumnailThread = null;
        }
        #endregion Load Android Video Data

        #region Add
        /// <summary>
        /// Add media file
        /// </summary>
        public override void AddData()
        {
            #region Drag Data
            string[] fileNames = null;
            // Both drag fields are reset as soon as they are read, so a later click on Add uses
            // the dialog instead of old dropped paths.
            if (IsDropImport)
            {
                if (DropFilePathes != null)
                {
                    fileNames = DropFilePathes;
                }
                IsDropImport = false;//Reset drag the import flag
                DropFilePathes = null;//clear drag file path
            }
            #endregion Drag Data
            else
            {
                //Get media filter
                string filter = GetMediaFilter();
                // With no filter for this category there is nothing to offer in the dialog, so the
                // add is abandoned and only logged.
                if (String.IsNullOrEmpty(filter))
                {
                    LogMessager.WriteInfo("Get Media Filter Error.");
                    return;
                }
                //Open file select window
                fileNames = ToolsHelperView.FileChooseDialog(filter, true);
            }            
            if (fileNames == null || fileNames.Count() == 0)
            {
                IsDropImport = false;
                LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }
            // One MediaTypeDll instance is shared by all duplicate checks and closed once after
            // the loop, rather than one instance per file.
            MediaTypeDll MI = new MediaTypeDll();
            List<string> addItems = new List<string>();
            foreach (var item in fileNames)
            {
                // A file counts as existing when a device video has the same name without
                // extension and the same duration; such files go to the skip report instead of
                // being imported.
                if (CheckIsAlreadyExist(item, MI) == null)
                {
                    addItems.Add(item);
                }
                else
                {
                    ResultDataManager.getInstence().AddSkipToCollection(Path.GetFileName(item), "MSG_TranResult_Skiped_Existed");
                }
            }
            if (MI != null)
            {
                MI.Close();
            }
            // Every chosen file already exists, so the user only gets a notice and no transfer
            // view opens.
            if (addItems.Count <= 0)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Exist_Selected"));
                return;
            }
            else if (addItems.Count() > Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount")))
            {
                ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("MSG_AddData_Tips"), Convert.ToInt32(LanguageResManager.GetResourceValue("AddDataCount"))));
            }
            LogMessager.WriteInfo(string.Format("Import Android {0} file count:{1}", menuItemModel.ItemCategory, fileNames.Count()));
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Category_Android, EventAction.Action_ADD, DetailOp.Op_Add, menuItemModel.ItemCategory.ToString(), fileNames.Count());
            // The import runs inside the transfer view this creates; its completion event
            // refreshes this list and its close event releases it.
            androidTransferVM = new AndroidImportViewModel(addItems.ToArray(), menuItemModel, _httpVideo);
            androidTransferVM.ImportCompletedEvent += new AndroidImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            androidTransferVM.CloseExportViewEvent += new AndroidImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            AndroidTransferExportControl transfeView = new AndroidTransferExportControl(menuItemModel);
            transfeView.DataContext = androidTransferVM;
            OnOpenTransferViewEvent(transfeView);
        }

        /// <summary>
        /// Reports the success count, unhooks this handler and reloads the device list so the new
        /// videos appear. Removing a new delegate for the same target and method removes the one
        /// added in AddData.
        /// </summary>
        private void transferVM_ImportCompletedEvent(int successCount, int totalCount)
        {
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Category_Android, EventAction.Action_ADD_SUCCESS, DetailOp.Op_Add, menuItemModel.ItemCategory.ToString(), successCount);
            if (androidTransferVM != null)
            {
                androidTransferVM.ImportCompletedEvent -= new AndroidImportViewModel.ImportCompletedHandler(transferVM_ImportCompletedEvent);
            }
            // Any drag state still set is cleared so the next add does not reuse dropped paths.
            if (IsDropImport)
            {
                DropFilePathes = null;
            }
            IsDropImport = false;
            Refresh();
        }

        /// <summary>
        /// Unhooks and releases the import view model before the base class closes the transfer
        /// view, so a later add starts from a fresh one.
        /// </summary>
        private void transferVM_CloseExportViewEvent()
        {
            androidTransferVM.CloseExportViewEvent -= new AndroidImportViewModel.CloseExportViewHandler(transferVM_CloseExportViewEvent);
            androidTransferVM = null;
            OnCloseTransferViewEvent();
        }

        /// <summary>
        /// Get Add Data File Filter
        /// </summary>
        /// <returns></returns>
        public string GetMediaFilter()
        {
            return ToolsHelperView.GetMediaFilter(menuItemModel.ItemCategory);
        }
        #endregion Add

        #region Export
        /// <summary>
        /// Export to iTunes
        /// </summary>
        /// <param name="isAllExport">Whether to export all items or the selected items</param>
        public override void AddToiTunes(bool isAllExport)
        {
            // The counters are reset because the base class keeps them between operations;
            // GetOperationItems then sets totalCount and totalSize again.
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes start!", menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            IEnumerable<AndroidVideoDataModel> exportItems = GetOperationItems(isAllExport);
            // Nothing to transfer: progress jumps to 100 so the transfer view can finish instead
            // of waiting.
            if (exportItems == null || exportItems.Count() == 0)
            {
                OnTransferProgressEvent(100.0);
                return;
            }
            List<HttpVideoModel> adVideoList = new List<HttpVideoModel>();
            foreach (AndroidVideoDataModel videoVM in exportItems)
            {
                adVideoList.Add(videoVM._apkVideoModel);
            }
            adToiTunesManager = new AdVideoToiTunes(_httpVideo);
            adToiTunesManager.TransferProgressEvent += new AdToiTunesBase.TransferProgressHandler(adToiTunesManager_TransferProgressEvent);
            adToiTunesManager.SingleTransferItemEvent += new AdToiTunesBase.SingleTransferItemHandler(adToiTunesManager_SingleTransferItemEvent);
            adToiTunesManager.ConvertProcessEvent += new AdToiTunesBase.ConvertProcessHandler(adToiTunesManager_ConvertProcessEvent);
            adToiTunesManager.ToiTunes(menuItemModel, adVideoList);
            adToiTunesManager.TransferProgressEvent -= new AdToiTunesBase.TransferProgressHandler(adToiTunesManager_TransferProgressEvent);
            adToiTunesManager.SingleTransferItemEvent -= new AdToiTunesBase.SingleTransferItemHandler(adToiTunesManager_SingleTransferItemEvent);
            adToiTunesManager.ConvertProcessEvent -= new AdToiTunesBase.ConvertProcessHandler(adToiTunesManager_ConvertProcessEvent);
            // The iTunes manager keeps its own count, so it is copied here rather than added up
            // from events as ExportToPC does.
            successCount=adToiTunesManager.successCount;
            LogMessager.WriteInfo(string.Format("Success transfed {0} '{1}' to iTunes!", successCount, menuItemModel.MenuItemName));
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            adToiTunesManager = null;
            LogMessager.WriteInfo(string.Format("Transfer {0} to iTunes end!", menuItemModel.MenuItemName));
        }

        /// <summary>
        /// This manager reports progress as a fraction, so it is scaled to percent; 0.42 becomes
        /// 42. The HttpVideo export handlers below pass their value through unchanged.
        /// </summary>
        private void adToiTunesManager_TransferProgressEvent(double process)
        {
            OnTransferProgressEvent(process * 100);
        }
        private void adToiTunesManager_SingleTransferItemEvent(string name)
        {
            OnTransferFileInfoEvent(name);
        }

        private void adToiTunesManager_ConvertProcessEvent(short process)
        {
            OnConvertFileInfoEvent(process);
        }
        /// <summary>
        /// Export to PC
        /// </summary>
        /// <param name="isAllExport">Whether to export all items or the selected items</param>
        public override void ExportToPC(bool isAllExport)
        {
            isCreateFloderSuccess = true;
            copySize = 0;
            totalSize = 0;
            successCount = 0;
            currCount = 0;
            LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc start!", menuItemModel.MenuItemName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), menuItemModel.MenuItemName));
            IEnumerable<AndroidVideoDataModel> exportItems = GetOperationItems(isAllExport);
            if (exportItems == null || exportItems.Count() == 0)
            {
                LogMessager.WriteInfo("ExportItems is empty.");
                OnTransferProgressEvent(100.0);
                return;
            }
            List<HttpVideoModel> adVideoList = new List<HttpVideoModel>();
            foreach (AndroidVideoDataModel videoVM in exportItems)
            {
                adVideoList.Add(videoVM._apkVideoModel);
            }
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Category_Android, EventAction.Action_EXPORT, DetailOp.Op_Export, menuItemModel.ItemCategory.ToString(), exportItems.Count());
            DateTime start = DateTime.Now;//Get export start time
            string exportDir = "";
            // A drag export uses the drop target as the folder and clears the drag flag, so the
            // next export through the menu uses the saved export path.
            if (IsDragExport)//drag the export
            {
                IsDragExport = false;
                if (DropFilePathes.Length != 0)
                {
                    exportDir = DropFilePathes[0];
                }
            }
            // Also covers a drag export with no usable path, which falls back to the saved export
            // path.
            if (String.IsNullOrEmpty(exportDir))
            {
                exportDir = SingleTransfer.GetInstance().GetExportPath(menuItemModel.ItemCategory);
            }
            if (_httpVideo != null)
            {
                _httpVideo.SingleTransferItemEvent += new BaseHttpCommunicate.SingleTransferItemHandler(_httpVideo_SingleTransferItemEvent);
                _httpVideo.TransferProgressEvent += new BaseHttpCommunicate.TransferProgressHandler(_httpVideo_TransferProgressEvent);
                _httpVideo.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(communicate_SingleTransferSuccessEvent);
                // Blocks until every file is copied; the events hooked just above fire during this
                // call.
                string result = _httpVideo.Export(exportDir, adVideoList);//transfer export data
                LogMessager.WriteInfo(string.Format("Transfer android {0} result:{1}.", menuItemModel.MenuItemName, result));
                _httpVideo.SingleTransferItemEvent -= new BaseHttpCommunicate.SingleTransferItemHandler(_httpVideo_SingleTransferItemEvent);
                _httpVideo.TransferProgressEvent -= new BaseHttpCommunicate.TransferProgressHandler(_httpVideo_TransferProgressEvent);
                _httpVideo.SingleTransferSuccessEvent -= new BaseHttpCommunicate.SingleTransferSuccessHandler(communicate_SingleTransferSuccessEvent);
            }
            // Forced to 100 even after a partial or failed export, so the transfer view always
            // completes.
            OnTransferProgressEvent(100.0);
            DateTime end = DateTime.Now;//Get export end time           
            LogMessager.WriteInfo(string.Format("Success transfed {0} Android '{1}' to pc!", successCount, menuItemModel.MenuItemName));
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Category_Android, EventAction.Action_EXPORT_SUCCESS, DetailOp.Op_Export, menuItemModel.ItemCategory.ToString(), successCount);
            OnTransferCountEvent(successCount, totalCount);
            RecoveryInitStatus();
            System.TimeSpan fromDateTick = new System.TimeSpan(start.Ticks);
            System.TimeSpan endDateTick = new System.TimeSpan(end.Ticks);
            // Duration() makes the span positive whatever the order of the subtraction, so the log
            // shows elapsed seconds.
            System.TimeSpan differenceValue = fromDateTick.Subtract(endDateTick).Duration();
            LogMessager.WriteInfo("Export Time:" + differenceValue.TotalSeconds);
            LogMessager.WriteInfo(string.Format("Transfer Android {0} to pc end!", menuItemModel.MenuItemName));
        }

        /// <summary>
        /// Grid and tile visibility are always set as a pair so exactly one view shows.
        /// </summary>
        internal void SwitchMediaViewToGrieViewMethod()
        {
            IsGridViewVisiable = Visibility.Visible;
            IsTileViewVisiable = Visibility.Collapsed;
        }

        internal void SwitchMediaViewToTileViewMethod()
        {
            IsGridViewVisiable = Visibility.Collapsed;
            IsTileViewVisiable = Visibility.Visible;
        }

        private void _httpVideo_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }
        private void _httpVideo_TransferProgressEvent(double progress)
        {
            OnTransferProgressEvent(progress);
        }
        public override void ImportToDevice()
        {

        }
        #endregion Export

        #region ExportToDevice
        /// <summary>
        /// Get the selected item number
        /// </summary>
        /// <returns>Returns the selected item number</returns>
        public override int GetSelectCount()
        {
            if (VideoList == null || VideoList.Count == 0)
            {
                return 0;
            }
            IEnumerable<AndroidVideoDataModel> selectTrackVMs = VideoList.Where(m => m.IsSelected == true);
            if (selectTrackVMs != null && selectTrackVMs.Count() > 0)
            {
                return selectTrackVMs.Count();
            }
            return 0;
        }
        /// <summary>
        /// Get the File Path of the selected video
        /// </summary>  
        /// <param name="exportCount">out put Export count</param>
        /// <returns>the File Path of the video</returns>
        public List<string> GetToDeviceTracks(bool isAllItem, ref int exportCount)
        {
            List<string> temp = new List<string>();
            string toDevicePath = RecoverySingle.CreateInstence().ExportPath;//Export
            string pathReceiver = "";
            if (!String.IsNullOrEmpty(toDevicePath))
            {
                pathReceiver = Path.Combine(toDevicePath, "Temp");//Temporary folder of iTunes data
                pathReceiver = Path.Combine(pathReceiver, menuItemModel.ItemCategory.ToString());
                // The folder is emptied first so files from an earlier run are not returned as
                // part of this one.
                if (Directory.Exists(pathReceiver))
                {
                    ToolsHelperView.DeleteFolderFiles(pathReceiver);
                }
                if (!Directory.Exists(pathReceiver))
                {
                    Directory.CreateDirectory(pathReceiver);
                }
            }
            List<HttpVideoModel> exportData = new List<HttpVideoModel>();
            IEnumerable<AndroidVideoDataModel> exportItems = GetOperationItems(isAllItem);
            if (exportItems != null && exportItems.Count() > 0)
            {
                foreach (AndroidVideoDataModel videoVM in exportItems)
                {
                    exportData.Add(videoVM._apkVideoModel);
                }
            }
            // exportCount is set even when no folder could be prepared, so the caller can still
            // report how many were asked for.
            exportCount = exportData.Count();
            if (!string.IsNullOrEmpty(pathReceiver) && Directory.Exists(pathReceiver))
            {
                if (_httpVideo != null)
                {
                    _httpVideo.SingleTransferItemEvent += new BaseHttpCommunicate.SingleTransferItemHandler(adVideo_SingleTransferItemEvent);
                    _httpVideo.TransferProgressEvent += new BaseHttpCommunicate.TransferProgressHandler(adVideo_TransferProgressEvent);
                    _httpVideo.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(communicate_SingleTransferSuccessEvent);
                    String Temp = _httpVideo.Export(pathReceiver, exportData);
                    // Only these two result codes get their own log lines; any other result goes
                    // on to collect whatever files arrived.
                    if (Temp == "0039")
                    {
                        LogMessager.WriteInfo("Disk space not enough");
                    }
                    else if (Temp == "0002")
                    {
                        LogMessager.WriteInfo("Device serianumber is null.");
                    }
                    _httpVideo.SingleTransferItemEvent -= new BaseHttpCommunicate.SingleTransferItemHandler(adVideo_SingleTransferItemEvent);
                    _httpVideo.TransferProgressEvent -= new BaseHttpCommunicate.TransferProgressHandler(adVideo_TransferProgressEvent);
                _httpVideo.SingleTransferSuccessEvent -= new BaseHttpCommunicate.SingleTransferSuccessHandler(communicate_SingleTransferSuccessEvent);
                    RecoveryInitStatus();
                    // The device connection is released after this transfer, before the folder is
                    // read.
                    _httpVideo.DisposeAndroidCommunicate();
                }
                // The result is whatever files the folder holds after the export, so a failed item
                // simply does not appear in the list.
                string[] addTracks = Directory.GetFiles(pathReceiver);
                if (addTracks != null && addTracks.Length > 0)
                {
                    foreach (string item in addTracks)
                    {
                        temp.Add(item);
                    }
                }
            }
            LogMessager.WriteInfo(string.Format("Get {0} data to device,data count:{1}", menuItemModel.MenuItemName, temp.Count));
            return temp;
        }

        /// <summary>
        /// Records every chosen video as skipped in the result report, for cases where the device
        /// transfer does not go ahead.
        /// </summary>
        public void GetToDeviceSkipTracks(bool isAllItem)
        {
            IEnumerable<AndroidVideoDataModel> exportItems = GetOperationItems(isAllItem);
            if (exportItems != null && exportItems.Count() > 0)
            {
                foreach (AndroidVideoDataModel videoVM in exportItems)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(videoVM.Name);
                }
            }
        }
        /// <summary>
        /// Adds the count from each successful event to successCount; ExportToPC and
        /// GetToDeviceTracks report it through OnTransferCountEvent.
        /// </summary>
        private void communicate_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            if (isSucess)
            {
                successCount+=count;
            }
        }

        private void adVideo_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }
        private void adVideo_TransferProgressEvent(double progress)
        {
            OnTransferProgressEvent(progress);
        }
        /// <summary>
        /// Get export data
        /// </summary>
        /// <param name="isAllItem">Whether all export or selected</param>
        /// <returns>Export data</returns>
        private IEnumerable<AndroidVideoDataModel> GetOperationItems(bool isAllItem)
        {
            List<AndroidVideoDataModel> ToDeviceVM = null;
            if (isAllItem)
            {
                //Determine whether to register,and get export data
                if (!SoftwareInfo.IsRegister)
                {
                    ProgramValidTools valid = ProgramValidTools.getInstance();
                    // Trial limit example: with FreeItems at 20 and 35 videos listed, GetRange
                    // keeps items 0 to 19 and flags the limit for the caller to report.
                    if (VideoList.Count > valid.FreeItems)
                    {
                        valid.IsExceedLimit = true;
                        ToDeviceVM = VideoList.ToList<AndroidVideoDataModel>().GetRange(0, valid.FreeItems);
                    }
                    else
                    {
                        ToDeviceVM = VideoList.ToList<AndroidVideoDataModel>();
                    }
                }
                else
                {
                    ToDeviceVM = VideoList.ToList<AndroidVideoDataModel>();
                }
            }
            else
            {
                //Get export data
                List<AndroidVideoDataModel> exportVMList = VideoList.Where(m => m.IsSelected == true).ToList<AndroidVideoDataModel>();
                if (exportVMList != null)
                {
                    //Determine whether to register,and get export data
                    if (!SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools valid = ProgramValidTools.getInstance();
                        if (exportVMList.Count() > valid.FreeItems)
                        {
                            valid.IsExceedLimit = true;
                            ToDeviceVM = exportVMList.GetRange(0, valid.FreeItems);
                        }
                        else
                        {
                            ToDeviceVM = exportVMList;
                        }
                    }
                    else
                    {
                        ToDeviceVM = exportVMList;
                    }
                }
            }
            // The totals set here are what the transfer progress and the final success and total
            // counts rely on, so every export calls this method before starting.
            if (ToDeviceVM != null && ToDeviceVM.Count() > 0)
            {
                totalCount = ToDeviceVM.Count();
                totalSize = ToDeviceVM.Sum(t => t.Size);
                LogMessager.WriteInfo("Android video Total Size:" + totalSize + " Total Count:" + totalCount);
                return ToDeviceVM;
            }
            return null;
        }

        #endregion ExportToDevice

        #region Import
        /// <summary>
        /// Android device import to Android device
        /// </summary>       
        public void AndroidDataToAndroidDevice(List<string> importData)
        {
            if (importData != null && importData.Count() > 0)
            {
                // Clone mode wipes the device's videos before importing, which is why the
                // duplicate check below is skipped in that mode.
                if (ProgramCaches.getInstence().IsCloneAndroidDevice)
                {
                    _httpVideo.EraseDevice();
                }
                MediaTypeDll MI = new MediaTypeDll();
                List<string> itemsToImport = new List<string>();
                foreach (string item in importData)
                {
                    if (ProgramCaches.getInstence().IsCloneAndroidDevice || CheckIsAlreadyExist(item, MI) == null)
                    {
                        itemsToImport.Add(item);
                    }
                    else
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(Path.GetFileName(item), "MSG_TranResult_Skiped_Existed");
                    }
                }
                if (MI != null)
                {
                    MI.Close();
                }
                // The converter may change the list while converting, so the list is read back
                // from it afterwards; it then holds what should be imported, not the original
                // paths.
                iTunesConvertToAndroid convert = iTunesConvertToAndroid.GetInstance(false);
                convert.needConvertFileList = itemsToImport;
                convert.ConvertFileNameEvent += ConvertFileNameEvent;
                convert.ConvertProgressEvent += ConvertProgressEvent;
                convert.ConvertFile();
                convert.ConvertFileNameEvent -= ConvertFileNameEvent;
                convert.ConvertProgressEvent -= ConvertProgressEvent;
                itemsToImport = convert.needConvertFileList;
                LogMessager.WriteInfo(string.Format("AndroidDataToAndroidDevice method,Start Import {0},Count:{1}", menuItemModel.MenuItemName, importData.Count()));
                _httpVideo.SingleTransferSuccessEvent += new BaseHttpCommunicate.SingleTransferSuccessHandler(ad_SingleTransferSuccessEvent);
                _httpVideo.SingleTransferItemEvent += new BaseHttpCommunicate.SingleTransferItemHandler(ad_SingleTransferItemEvent);
                _httpVideo.TransferProgressEvent += new BaseHttpCommunicate.TransferProgressHandler(ad_TransferProgressEvent);
                // With the distinct option chosen, HttpVideo.Distinct is called before Import.
                if (ProgramCaches.getInstence().IsDistinctSelect)
                {
                    _httpVideo.Distinct();
                }
                _httpVideo.Import(itemsToImport);
                _httpVideo.SingleTransferSuccessEvent -= new BaseHttpCommunicate.SingleTransferSuccessHandler(ad_SingleTransferSuccessEvent);
                _httpVideo.SingleTransferItemEvent -= new BaseHttpCommunicate.SingleTransferItemHandler(ad_SingleTransferItemEvent);
                _httpVideo.TransferProgressEvent -= new BaseHttpCommunicate.TransferProgressHandler(ad_TransferProgressEvent);
                RecoveryInitStatus();
                // The device connection is closed before the converter's temporary files are
                // removed, so the import has finished with them.
                _httpVideo.DisposeAndroidCommunicate();
                convert.DeleteTempFile();
                LogMessager.WriteInfo("end AndroidDataToAndroidDevice。");
            }
        }

        /// <summary>
        /// Shows the current file name from ConvertFileNameEvent with a percentage, for example
        /// "(45%)".
        /// </summary>
        private void ConvertProgressEvent(double progress)
        {
            OnTransferFileInfoEvent(string.Format(LanguageResManager.GetResourceValue("ImportSync_id_13"), currConvertFileName)+" ("+progress+"%)");
        }
        /// <summary>
        /// Set by ConvertFileNameEvent so progress messages can name the file being converted.
        /// </summary>
        string currConvertFileName = "";
        private void ConvertFileNameEvent(string fileName)
        {
            currConvertFileName = fileName;
            OnTransferFileInfoEvent(string.Format(LanguageResManager.GetResourceValue("ImportSync_id_13"), fileName));
        }
        /// <summary>
        /// Import progress is not passed on to the view here; only file names and results are.
        /// </summary>
        void ad_TransferProgressEvent(double progress)
        {
        }
        void ad_SingleTransferItemEvent(string itemName)
        {
            OnTransferFileInfoEvent(itemName);
        }
        /// <summary>
        /// Forwards each per-file import result to the base class for the import report.
        /// </summary>
        void ad_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            OnImportResultEvent(isSucess, count);
        }
        #endregion Import

        #region Share Method
        /// <summary>
        /// Check Is Exist Video 
        /// </summary>       
        /// <returns>exist video else null</returns>
        private HttpVideoModel CheckIsAlreadyExist(string item, MediaTypeDll MI)
        {
            HttpVideoModel adModel = null;
            // Only an existing file is opened; the metadata reads below each swallow their own
            // errors and keep their default values.
            if (File.Exists(item))
            {
                MI.Open(item);
            }
            string fileName = Tools.TryGetFileNameWithoutExtension(item);
            string duration = "";
            try
            {
                duration = MI.Get(StreamKind.General, 0, "Duration");
            }
            catch
            {

            }
            try
            {
                string album = MI.Get(StreamKind.General, 0, "Album");
            }
            catch
            {
            }
            string artist = "<unknown>";
            try
            {
                artist = MI.Get(StreamKind.General, 0, "Album/Performer");
                if (string.IsNullOrEmpty(artist))
                {
                    artist = MI.Get(StreamKind.General, 0, "Performer");
                }
                if (string.IsNullOrEmpty(artist))
                {
                    artist = "<unknown>";
                }
            }
            catch
            {
                artist = "<unknown>";
            }
            // An empty duration means it could not be read, so the file is treated as new; the
            // same happens when the device list has not been loaded.
            if (data != null && data.Count > 0 && !string.IsNullOrEmpty(duration))
            {
                // The duration text is turned into a double and compared exactly with the device
                // value, so a file whose durations differ in any digit counts as new.
                adModel = data.Find(m => m.name == fileName && m.duration == Convert.ToDouble(duration));
            }
            return adModel;
        }
        /// <summary>
        /// Get Video track needed for iTunes
        /// </summary>
        /// <param name="isAllItem">flag:whether fetch all tracks</param>
        /// <returns>Android data needed for iTunes</returns>
        public List<HttpVideoModel> GetADData(bool isAllItem)
        {
            List<HttpVideoModel> listVideo = new List<HttpVideoModel>();
            IEnumerable<AndroidVideoDataModel> selectItemVMs = null;
            if (isAllItem)
            {
                selectItemVMs = VideoList;
            }
            else
            {
                //Get selected Video
                selectItemVMs = VideoList.Where(m => m.IsSelected == true);
            }
            if (selectItemVMs != null && selectItemVMs.Count() > 0)
            {
                foreach (AndroidVideoDataModel videoVM in selectItemVMs)
                {
                    listVideo.Add(videoVM._apkVideoModel);
                }
            }
            return listVideo;
        }
        #endregion  

        #region Search Method
        /// <summary>
        /// Search video
        /// </summary>
        /// <param name="searchContent">Search term</param>
        /// <returns>Search return result</returns>
        public override bool SearchData(string searchContent)
        {
            // A repeated query is ignored, so typing the same text twice does not rebuild the
            // list.
            if (searchContent == lastSearchData)
            {
                return false;
            }
            lastSearchData = searchContent;
            // Saved only when no search is active, so a second query still searches the full list
            // rather than the previous results.
            if (CacheVideoList == null)
            {
                CacheVideoList = VideoList.ToList<AndroidVideoDataModel>();
            }
            if (App.Current == null)
            {
                return false;
            }
            if (String.IsNullOrEmpty(searchContent)) //Call the search box to reset the data
            {
                if (CacheVideoList != null && CacheVideoList.Count > 0)
                {
                    foreach (var cacheItem in CacheVideoList)
                    {
                        // Each item's selection is stored in IsSearchSelected and copied back when
                        // it is re-added, so checkbox state survives the list being rebuilt.
                        cacheItem.IsSearchSelected = cacheItem.IsSelected;
                    }
                }
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    VideoList.Clear();
                    foreach (AndroidVideoDataModel item in CacheVideoList)
                    {
                        item.IsSelected = item.IsSearchSelected;
                        VideoList.Add(item);
                    }
                    if (VideoList != null && VideoList.Count > 0)
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                    else
                    {
                        IsHasData = Visibility.Visible;
                    }
                    // Clearing the cache ends the search; the next query takes a new snapshot.
                    CacheVideoList = null;
                }));
                return true;
            }
            //Call the search box to reset the data and use the buffer for the results of the search operation
            searchContent = searchContent.ToLower().Replace(" ", "");
            // Searches the cache, not VideoList, so narrowing and widening a query both work from
            // the full list.
            List<AndroidVideoDataModel> contactVMList = CacheVideoList.FindAll(b => b.Name.ToLower().Replace(" ", "").Contains(searchContent) 
            || b.Artist.ToLower().Replace(" ", "").Contains(searchContent) || b.Album.ToLower().Replace(" ", "").Contains(searchContent));
            
            // The filter above lowercases Name, Artist and Album and removes their spaces, and
            // does the same to searchContent, so "myclip" and "My Clip" both find "My Clip".
            if (contactVMList != null && contactVMList.Count > 0)
            {
                foreach (var searchItem in contactVMList)
                {
                    searchItem.IsSearchSelected = searchItem.IsSelected;
                }
                if (App.Current != null)
                {
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        VideoList.Clear();
                        foreach (AndroidVideoDataModel item in contactVMList)
                        {
                            item.IsSelected = item.IsSearchSelected;
                            VideoList.Add(item);
                        }
                    }));
                }
            }
            else
            {
                // No match: the visible list is emptied and the no-data panel is shown below.
                VideoList.Clear();
            }
            if (VideoList != null && VideoList.Count > 0)
            {
                IsHasData = Visibility.Collapsed;
                return true;
            }
            else
            {
                IsHasData = Visibility.Visible;
            }
            return false;//Finishing search and updating the interface
        }
        #endregion Search Method

        #region interface realization
        /// <summary>
        /// PreView Track
        /// </summary>
        public override void PreViewData()
        {

        }
        #endregion

        #region IRefreshAndDel
        /// <summary>
        /// Videos chosen for the pending delete; set by Delete and read by the delete thread after
        /// the progress window loads.
        /// </summary>
        List<HttpVideoModel> arVideoDeleted = null;
        /// <summary>
        /// Delete data operation
        /// </summary>     
        public bool Delete()
        {
            arVideoDeleted = GetADData(false);
            if (arVideoDeleted != null && arVideoDeleted.Count > 0)
            {
                string message = "";

                if (arVideoDeleted.Count == 1)
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }
                if (ToolsHelperView.OpenConfirmWindow(message, ButtonType.YesNO))
                {
                    // successCount is reset here because the delete thread adds the deleted count
                    // to it and SetDeleteTip shows it.
                    successCount = 0;
                    deleteWindow = new DeleteProgressWindow();
                    message = LanguageResManager.GetResourceValue("MSG_COM_Deleting");
                    SetDeleteTip(message);
                    // The delete starts only after the window has loaded, so its text blocks exist
                    // when SetDeleteTip changes them.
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
            return true;
        }
        private DeleteProgressWindow deleteWindow = null;
        /// <summary>
        /// Runs the delete on its own thread: sends the chosen videos to the device and reads back
        /// the deleted ids. It removes each one from every list, then shows the completed message,
        /// resets the search and refreshes the statistics, the no-data panel and the select-all
        /// checkbox.
        /// </summary>
        private void deleteWindow_LoadSucessEvent()
        {
            Thread thread = new Thread(() =>
            {
                string result = _httpVideo.Delete(arVideoDeleted);
                string message = "";
                // The device returns a JSON array of deleted ids. Only those are removed, so for 3
                // chosen and 2 confirmed, 2 rows disappear and successCount becomes 2.
                if (!String.IsNullOrEmpty(result))
                {
                    string[] videoIDs = JsonSerializer.Parse<String[]>(result);
                    if (videoIDs != null && videoIDs.Length != 0)
                    {
                        foreach (string id in videoIDs)
                        {
                            _httpVideo_SingleDeleteADTrackEvent(id);
                        }
                        successCount +=videoIDs.Length;
                    }
                }
                message = LanguageResManager.GetResourceValue("MSG_COM_Delete_Complete");
                SetDeleteTip(message, true);
                //Turn off data operation unit
                arVideoDeleted = null;
                ClearSearch(false);
                //Update statistical data
                StatisticalData();
                if (VideoList != null && VideoList.Count > 0)
                {
                    IsHasData = Visibility.Collapsed;
                }
                else
                {
                    IsHasData = Visibility.Visible;
                }
                // The search cache is dropped after the delete, so the next search takes a new
                // snapshot from the updated list.
                CacheVideoList = null;

                if (App.Current != null)
                {
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (viewControl != null && viewControl._baseCheck != null)
                        {
                            viewControl.CheckSelectAllState();
                        }
                    }
                    ));
                }
            });
            thread.Name = "delete_Video_thread";
            thread.Start();
        }

        private void _httpVideo_SingleDeleteADTrackEvent(string id)
        {
            RemoveCollection(id);
        }

        /// <summary>
        /// Updates the delete window through BeginInvoke, so the calling thread does not wait for
        /// the UI. With isSucess it hides the progress bar and shows the count, using the singular
        /// message for 0 or 1 and the plural one above that.
        /// </summary>
        private void SetDeleteTip(string message, bool isSucess = false)
        {
            if (App.Current == null)
            {
                return;
            }
            App.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (deleteWindow != null)
                {
                    deleteWindow.deleteTip.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    deleteWindow.deleteTip.Text = message;
                    if (isSucess)
                    {
                        deleteWindow.progressBorder.Visibility = Visibility.Collapsed;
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
        /// Removes one id from the device list, the visible list and the search cache on the UI
        /// thread, so a deleted video does not return when a search is cleared.
        /// </summary>
        private void RemoveCollection(string vID)
        {
            if (App.Current != null)
            {
                App.Current.Dispatcher.Invoke(new Action(
                    () =>
                    {
                        // VideoList is searched only while data holds items; both lists are filled
                        // by the same load.
                        if (data != null && data.Count >= 1)
                        {
                            for (int i = 0; i < data.Count(); i++)
                            {
                                if (data[i].id == vID)
                                {
                                    data.RemoveAt(i);
                                }
                            }
                            for (int i = 0; i < VideoList.Count; i++)
                            {
                                if (VideoList[i].Id == vID)
                                {
                                    VideoList.RemoveAt(i);
                                }
                            }
                        }
                        // The search cache holds items hidden by the current filter, so it is
                        // updated too.
                        if (CacheVideoList != null && CacheVideoList.Count > 0)
                        {
                            for (int i = 0; i < CacheVideoList.Count; i++)
                            {
                                if (CacheVideoList[i].Id == vID)
                                {
                                    CacheVideoList.RemoveAt(i);
                                }
                            }
                        }
                    }
                ));
            }
        }
        /// <summary>
        /// Update statistical data
        /// </summary>
        private void StatisticalData()
        {
            ItemName = menuItemModel.MenuItemName;
            int count = 0;
            // This local shadows the totalSize field, so the header figures do not change the
            // export totals.
            long totalSize = 0;
            if (VideoList != null && VideoList.Count > 0)
            {
                count = VideoList.Count;
                totalSize = VideoList.Sum(t => t.Size);
            }
            StatisticalDatas(count, totalSize);
        }

        /// <summary>
        /// Refresh data operation
        /// </summary>
        public void Refresh()
        {
            if (IsRefreshData)
            {
                return;
            }
            IsRefreshData = true;
            Thread thread = new Thread(() =>
            {
                InitVideoData();
            });
            thread.Name = "AndroidVideoRefreshThread";
            thread.Start();
        }
        #endregion IRefreshAndDel

        #region other interface realization

        public override void MoveToIOSDevice(bool isAll)
        {

        }
        /// <summary>
        /// Resumes a paused transfer first (clearing the pause and setting autoReset), so a paused
        /// transfer can go on to the next item, then marks the skip and passes it to HttpVideo.
        /// </summary>
        public override void SkipCommand()
        {
            ReStartCommand();
            this.IsSkip = true;
            if (_httpVideo != null)
            {
                _httpVideo.SkipCommand();
            }
        }

        /// <summary>
        /// Marks the transfer as paused here and in HttpVideo; ReStartCommand undoes both.
        /// </summary>
        public override void PauseCommand()
        {
            this.IsSuspend = true;
            if (_httpVideo != null)
            {
                _httpVideo.PauseCommand();
            }
        }

        /// <summary>
        /// Clears the pause, releases anything waiting on autoReset and tells HttpVideo to go on.
        /// </summary>
        public override void ReStartCommand()
        {
            this.IsSuspend = false;
            if (autoReset != null)
            {
                autoReset.Set();
            }
            if (_httpVideo != null)
            {
                _httpVideo.StartCommand();
            }
        }

        /// <summary>
        /// Records every visible video as skipped in the result report.
        /// </summary>
        public override void WriteSkipItem()
        {
            if (VideoList != null && VideoList.Count > 0)
            {
                foreach (AndroidVideoDataModel i in VideoList)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(i.Name);
                }
            }
        }
        #endregion


        /// <summary>
        /// Fits whole tiles to the panel width and shares the leftover width out as extra size for
        /// each tile, rounded down to an even number. For a width of 800: 4 tiles of 174 use 696,
        /// the 104 left over divided by 4 is 26, so tiles become 200 by 244 with 176 pixel images.
        /// The width must be at least 174, so that everyLineCount is not zero in the division.
        /// </summary>
        public void ResetSize(double width)
        {
            int everyLineCount = (int)(width / defaultPhotoItemWidth);
            int residuePadding = (int)(width - everyLineCount * defaultPhotoItemWidth) / everyLineCount;
            // An odd padding is lowered by one, so 700 pixels gives 4 tiles, 4/4 = 1, then 0, and
            // the tiles keep their default size.
            if (residuePadding % 2 != 0)
            {
                residuePadding--;
            }
            this.PhotoItemWidth = defaultPhotoItemWidth + residuePadding;
            this.PhotoItemHeight = defaultPhotoItemHeight + residuePadding;
            this.PhotoWidth = defaultPhotoWidth + residuePadding;
            this.PhotoHeight = defaultPhotoHeight + residuePadding;
        }
    }
}
