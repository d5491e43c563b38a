/*
 * Presents an iCloud photo library as albums and thumbnails, and copies album photos either to a
 * PC folder or, through a temporary folder, onto an Android device. LoadiCloudData reads album
 * records from CloudClient and, on the UI dispatcher, fills AlbumCollection with four recognised
 * smart albums plus user albums. Thumbnails for CloudPhotoList items are fetched on a worker
 * thread and turned into bitmaps on the dispatcher. The Android transfer makes two passes over
 * AlbumCollection: GetAlbumChild loads each album's records, then GetPhotoData downloads them and
 * an AndroidImportViewModel pushes that album's files to the device. The base-class flags IsSkip
 * and IsSuspend, together with the current androidImportViewModel, let the thread-control
 * overrides pause, resume or cancel whichever loop is running.
 */
using AndroidTransfer.iCloud;
using AndroidTransfer.iCloud.Model;
using AndroidTransfer.Model;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.iCloudViewModel;
using CommonModelLibrary.Model;
using CalrivioLib.Parsers.Photo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using ToolsHelper;
using ToolsHelper.PhotoTool;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace ralviTo.ViewModel.iCloudViewModel
{
    /// <summary>
    /// View model for the iCloud photo category; the iCloudClient and the menu category come in
    /// through the constructor, and all cloud reads and downloads go through the inherited
    /// CloudClient.
    /// </summary>
    public class iCloudPhotoViewModel : CloudBaseViewModel
    {
        #region filed
        /// <summary>
        /// Thumbnail cell size for the wrap panel, starting at 170 by 170; the setter raises a
        /// change notification so the view can resize cells.
        /// </summary>
        private double _vwpItemWidth = 170;
        public double VwpItemWidth
        {
            get { return _vwpItemWidth; }
            set { _vwpItemWidth = value; OnPropertyChanged("VwpItemWidth"); }
        }
        private double _vwpItemHeight = 170;
        public double VwpItemHeight
        {
            get { return _vwpItemHeight; }
            set { _vwpItemHeight = value; OnPropertyChanged("VwpItemHeight"); }
        }

        /// <summary>
        /// Starts collapsed; SwitchListView always sets this and iCloudThumbnailViewVisibility to
        /// opposite values, so exactly one of the two views shows.
        /// </summary>
        private Visibility _icloudDetailViewVisibility = Visibility.Collapsed;
        public Visibility iCloudDetailViewVisibility
        {
            get { return _icloudDetailViewVisibility; }
            set { _icloudDetailViewVisibility = value; OnPropertyChanged("iCloudDetailViewVisibility"); }
        }
        /// <summary>
        /// Placeholder thumbnail built once by CreatePhotoDefaultImage; SetPhotoThumbSource assigns
        /// it whenever no loaded thumbnail can be copied.
        /// </summary>
        private BitmapImage _defaultPhotoImage = null;
        private Visibility _icloudThumbnailViewVisibility;
        public Visibility iCloudThumbnailViewVisibility
        {
            get { return _icloudThumbnailViewVisibility; }
            set { _icloudThumbnailViewVisibility = value; OnPropertyChanged("iCloudThumbnailViewVisibility"); }
        }

        /// <summary>
        /// Created in the constructor and used by GetPhotoThumbnail to turn downloaded bytes into
        /// thumbnail bytes; GetPhotoThumbnail stops if it is null.
        /// </summary>
        private PhotoDataAccess _photoAccess;
        /// <summary>
        /// Keyed by string; LoadiCloudData empties it on every reload.
        /// </summary>
        private Dictionary<string, List<iCloudPhotoItemModel>> CachePhotoVMs = new Dictionary<string, List<iCloudPhotoItemModel>>();
        /// <summary>
        /// Filled by GetSelectCount only when at least one photo is selected; otherwise it keeps
        /// the previous list.
        /// </summary>
        private List<iCloudPhotoItemModel> SelectPhotos;//当前选择需要操作的照片
        /// <summary>
        /// Grows by 100 for each photo finished in OnCommandExportPhotoMethod, whether the download
        /// succeeded or not, so it holds completed photos in percent units for the progress
        /// handler.
        /// </summary>
        private double progressCache;//当前已下载进度
        /// <summary>
        /// Number of photos already processed by OnCommandExportPhotoMethod; the progress handler
        /// adds progressCache only once this is above zero.
        /// </summary>
        private int downloadNum;
        public iCloudDetailViewModel cloudDetailVM;
        private bool _isRefreshLoad;
        /// <summary>
        /// Plain flag with no change notification, so bindings will not see updates to it.
        /// </summary>
        public bool IsRefreshLoad
        {
            get { return _isRefreshLoad; }
            set { _isRefreshLoad = value; }
        }
        private iCloudPhotoAlbumRecords _photoAlbumRecords;
        public iCloudPhotoAlbumRecords PhotoAlbumRecords
        {
            get { return _photoAlbumRecords; }
            set { _photoAlbumRecords = value; }
        }
        private bool _isListViewEnable = true;
        public bool IsListViewEnable
        {
            get { return _isListViewEnable; }
            set { _isListViewEnable = value; OnPropertyChanged("IsListViewEnable"); }
        }
        #region img
        /// <summary>
        /// Tip icons loaded by CreatePhotoDefaultImage; these setters raise no change notification,
        /// unlike the visibility properties above.
        /// </summary>
        BitmapImage _tipsImg1;
        public BitmapImage TipsImg1
        {
            get { return _tipsImg1; }
            set { _tipsImg1 = value; }
        }

        BitmapImage _tipsImg2;
        public BitmapImage TipsImg2
        {
            get { return _tipsImg2; }
            set { _tipsImg2 = value; }
        }

        BitmapImage _tipsImg3;
        public BitmapImage TipsImg3
        {
            get { return _tipsImg3; }
            set { _tipsImg3 = value; }
        }

        BitmapImage _tipsImg4;
        public BitmapImage TipsImg4
        {
            get { return _tipsImg4; }
            set { _tipsImg4 = value; }
        }

        BitmapImage _tipsImg5;
        public BitmapImage TipsImg5
        {
            get { return _tipsImg5; }
            set { _tipsImg5 = value; }
        }

        BitmapImage _tipsImg6;
        public BitmapImage TipsImg6
        {
            get { return _tipsImg6; }
            set { _tipsImg6 = value; }
        }
        #endregion

        /// <summary>
        /// Empty-state indicator: LoadiCloudData sets it Visible when no album data or no albums
        /// result, and Collapsed at the start of each load.
        /// </summary>
        private Visibility _isHasPhotoAlbumData = Visibility.Collapsed;
        public Visibility IsHasPhotoAlbumData
        {
            get { return _isHasPhotoAlbumData; }
            set { _isHasPhotoAlbumData = value; OnPropertyChanged("IsHasPhotoAlbumData"); }
        }

        /// <summary>
        /// Photos currently shown; selection counting, thumbnail copying and background thumbnail
        /// loading all read this list.
        /// </summary>
        private ObservableCollection<iCloudPhotoItemModel> _cloudPhotoList = new ObservableCollection<iCloudPhotoItemModel>();
        public ObservableCollection<iCloudPhotoItemModel> CloudPhotoList
        {
            get { return _cloudPhotoList; }
            set { _cloudPhotoList = value; OnPropertyChanged("CloudPhotoList"); }
        }

        /// <summary>
        /// Album tiles built by LoadiCloudData; ExportToAndroid walks this collection in order for
        /// both of its passes.
        /// </summary>
        private ObservableCollection<AlbumPhotoViewModel> _albumCollection = new ObservableCollection<AlbumPhotoViewModel>();
        public ObservableCollection<AlbumPhotoViewModel> AlbumCollection
        {
            get { return _albumCollection; }
            set
            {
                _albumCollection = value;
                OnPropertyChanged("AlbumCollection");
            }
        }
        /// <summary>
        /// Shared result collector; skipped albums and photos are recorded here with a reason text.
        /// </summary>
        private ResultDataManager resultData = ResultDataManager.getInstence();
        #endregion

        /// <summary>
        /// Keeps the menu category in icloudDataItem, whose MenuItemName appears in export log
        /// lines and the transfer title.
        /// </summary>
        public iCloudPhotoViewModel(iCloudClient icloudClient, MenuItemModel icloudCategory)
            : base(icloudClient)
        {
            this.icloudDataItem = icloudCategory;
            this._photoAccess = new PhotoDataAccess();
        }

        #region implement
        /// <summary>
        /// Rebuilds AlbumCollection from iCloud and reports the summed photo count through
        /// StatisticalDatas, reporting 0 on each early exit.
        /// </summary>
        public override void LoadiCloudData()
        {
            // Hides the empty-state hint first so a previous empty result does not linger while
            // this load runs.
            if (IsHasPhotoAlbumData == Visibility.Visible)
            {
                IsHasPhotoAlbumData = Visibility.Collapsed;
            }
            int totalCount = 0;
            // A null result, no batches, or an empty first batch each end the load with the empty
            // hint visible and a count of 0.
            iCloudPhotoAlbumRecords allPhotoRecords = CloudClient.ReadPhotoAlbumData();
            if (allPhotoRecords == null)
            {
                this.IsHasPhotoAlbumData = Visibility.Visible;
                this.StatisticalDatas(totalCount, 0);
                return;
            }
            if (allPhotoRecords.BatchDatas == null || allPhotoRecords.BatchDatas.Count == 0)
            {
                this.IsHasPhotoAlbumData = Visibility.Visible;
                this.StatisticalDatas(totalCount, 0);
                return;
            }
            // Only the first batch is read for the smart albums; any further batches in
            // allPhotoRecords are ignored.
            List<iCloudPhotoAlbumRecords.BatchRecords.AlbumRecordModel> AlbumRecordData = allPhotoRecords.BatchDatas.First().AlbumRecordData;
            if (AlbumRecordData == null || AlbumRecordData.Count == 0)
            {
                this.IsHasPhotoAlbumData = Visibility.Visible;
                this.StatisticalDatas(totalCount, 0);
                return;
            }
            // User-created albums are read here, off the UI thread, so the dispatcher block below
            // only builds view models.
            iCloudPhotoAlbumRecords photoOtherAlbumRecords = CloudClient.ReadPhotoOtherAlbumData();
            // The first record whose name contains "Video" is kept only so its item count can be
            // removed from the all-photos total below.
            iCloudPhotoAlbumRecords.BatchRecords.AlbumRecordModel VideoAlbumModel = AlbumRecordData.Find(a => { return a.recordName.Contains("Video"); });
            // Drops video, time-lapse and slow-motion albums; of what remains, only the four names
            // matched inside the loop become tiles.
            List<iCloudPhotoAlbumRecords.BatchRecords.AlbumRecordModel> AlbumList = AlbumRecordData.FindAll(r => {
                return !r.recordName.Contains("Video") && !r.recordName.Contains("Timelapse")
                  && !r.recordName.Contains("Slomo");//排除延时、慢动作、视频
            });
            if (AlbumList == null)
            {
                this.StatisticalDatas(totalCount, 0);
                return;
            }
            // Any cached photo lists belong to the previous album set, so they are dropped before
            // the rebuild.
            if (CachePhotoVMs != null)
                CachePhotoVMs.Clear();
            // Without a running WPF application there is no dispatcher, so the load stops without
            // touching the collection.
            if (Application.Current == null) return;
            // Invoke runs the block synchronously on the UI thread, so the local totalCount is
            // final when the method returns; the collection must be changed there because the view
            // is bound to it.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (AlbumCollection != null)
                    this.AlbumCollection.Clear();
                foreach (var album in AlbumList)
                {
                    if (album.fields != null)
                    {
                        // Albums reporting zero or fewer items get no tile.
                        int albuimCount = album.fields.itemCount.value;
                        if (albuimCount > 0)
                        {
                            AlbumPhotoViewModel albumVM = new AlbumPhotoViewModel(album);
                            albumVM.AlbumCount = albuimCount;
                            // The all-photos album reads with the AddedDate query and no
                            // QueryType, and it is the only smart album with IsAddEnable true.
                            if (album.recordName.Contains("CPLAssetByAddedDate"))//所有照片
                            {
                                albumVM.IsAddEnable = true;
                                albumVM.KeyName = "ALLPhotos";
                                albumVM.SortType = 0;
                                albumVM.QueryName = "CPLAssetAndMasterByAddedDate";
                                albumVM.QueryType = null;
                                albumVM._albumImgSourceKey = "CloudAllPhoto";
                                albumVM._albumSelImgSourceKey = "CloudAllPhoto2";

                                albumVM.AlbumName = LanguageResManager.GetResourceValue("MenuItem_id_9");
                                if (VideoAlbumModel != null && VideoAlbumModel.fields != null)
                                {
                                    // Its count includes videos, so the Video album's count is
                                    // subtracted; for example 1200 items with 150 videos shows
                                    // 1050.
                                    albumVM.AlbumCount = albumVM.AlbumCount - VideoAlbumModel.fields.itemCount.value;
                                }
                            }
                            else if (album.recordName.Contains("Favorite"))//收藏
                            {
                                // Favorites, panoramas and screenshots share the smart-album query
                                // and differ only in QueryType, key, icons and localized name.
                                albumVM.IsAddEnable = false;
                                albumVM.KeyName = "Favorite";
                                albumVM.SortType = 0;
                                albumVM.QueryName = "CPLAssetAndMasterInSmartAlbumByAssetDate";
                                albumVM.QueryType = "Favorite";
                                albumVM._albumImgSourceKey = "PhotoViewFavorite";
                                albumVM._albumSelImgSourceKey = "PhotoViewFavorite2";
                                albumVM.AlbumName = LanguageResManager.GetResourceValue("MenuItem_id_67");
                            }
                            else if (album.recordName.Contains("Panorama"))//全景
                            {
                                albumVM.IsAddEnable = false;
                                albumVM.KeyName = "Panorama";
                                albumVM.SortType = 0;
                                albumVM.QueryName = "CPLAssetAndMasterInSmartAlbumByAssetDate";
                                albumVM.QueryType = "PANORAMA";
                                albumVM._albumImgSourceKey = "CloudPhotoAlbumPanoramic";
                                albumVM._albumSelImgSourceKey = "CloudPhotoAlbumPanoramic2";
                                albumVM.AlbumName = LanguageResManager.GetResourceValue("MenuItem_id_49");
                            }
                            else if (album.recordName.Contains("Screenshot"))//截图
                            {
                                albumVM.IsAddEnable = false;
                                albumVM.KeyName = "Screenshot";
                                albumVM.SortType = 0;
                                albumVM.QueryName = "CPLAssetAndMasterInSmartAlbumByAssetDate";
                                albumVM.QueryType = "Screenshot";
                                albumVM._albumImgSourceKey = "PhotoViewScreenshot";
                                albumVM._albumSelImgSourceKey = "PhotoViewScreenshot2";
                                albumVM.AlbumName = LanguageResManager.GetResourceValue("MenuItem_id_64");
                            }
                            else
                                continue;
                            // Smart-album types are sent upper-cased, so "Favorite" is queried as
                            // "FAVORITE"; the custom-album GUIDs set later are not passed through
                            // this step.
                            if (!string.IsNullOrEmpty(albumVM.QueryType))
                                albumVM.QueryType = albumVM.QueryType.ToUpper();
                            // The running total uses the adjusted AlbumCount, so the all-photos
                            // tile contributes its video-free number.
                            totalCount += albumVM.AlbumCount;
                            AlbumCollection.Add(albumVM);
                        }
                    }
                }
                // Every batch of user albums is read, and unlike smart albums a custom album with
                // a count of zero still gets a tile.
                if (photoOtherAlbumRecords != null && photoOtherAlbumRecords.BatchDatas != null)
                {
                    foreach (var item in photoOtherAlbumRecords.BatchDatas)
                    {
                        List<iCloudPhotoAlbumRecords.BatchRecords.AlbumRecordModel> otherAlbumList = item.AlbumRecordData;
                        if (otherAlbumList != null && otherAlbumList.Count > 0)
                        {
                            foreach (var album in otherAlbumList)
                            {
                                if (album.fields != null)
                                {
                                    AlbumPhotoViewModel albumVM = new AlbumPhotoViewModel(album);
                                    albumVM.IsAddEnable = true;
                                    albumVM.IsCustomAlbum = true;
                                    albumVM.AlbumCount = album.fields.itemCount.value;
                                    // Custom albums keep their own sort direction from the record
                                    // instead of the fixed 0 used for smart albums.
                                    albumVM.SortType = album.sortAscending;
                                    // KeyName is the lower-cased album GUID; without a GUID it
                                    // falls back to the current time as yyyyMMddHHmmss, which two
                                    // albums built in the same second would share.
                                    albumVM.KeyName = !string.IsNullOrEmpty(album.albumGuid) ? album.albumGuid.ToLower() : DateTime.Now.ToString("yyyyMMddHHmmss");
                                    albumVM.QueryName = "CPLContainerRelationLiveByPosition";
                                    // The position query takes the album GUID, in its original
                                    // case, as its type; an empty string is used when the GUID is
                                    // missing.
                                    albumVM.QueryType = !string.IsNullOrEmpty(album.albumGuid) ? album.albumGuid : "";
                                    albumVM._albumImgSourceKey = "PhotoViewSyncAlbum";
                                    albumVM._albumSelImgSourceKey = "PhotoViewSyncAlbum2";
                                    albumVM.AlbumName = album.albumName;
                                    totalCount += albumVM.AlbumCount;
                                    AlbumCollection.Add(albumVM);
                                }
                            }
                        }
                    }
                }
                // Checked after both loops, so the hint appears only if neither smart nor custom
                // albums produced a tile.
                if (AlbumCollection.Count == 0)
                {
                    this.IsHasPhotoAlbumData = Visibility.Visible;
                }
                this.StatisticalDatas(totalCount, 0);
            }));
        }

        /// <summary>
        /// Recomputes the total from the tiles already in AlbumCollection, without contacting
        /// iCloud, reports it and returns it; an empty collection gives 0.
        /// </summary>
        public int StatisticalData()
        {
            int _countAll = 0;
            foreach (var item in AlbumCollection)
            {
                _countAll += item.AlbumCount;
            }
            this.StatisticalDatas(_countAll, 0);
            return _countAll;
        }

        #region predict
        /// <summary>
        /// Builds the placeholder and tip images on the UI thread from resource-string URIs,
        /// creating only those still null, so repeated calls reuse the existing bitmaps.
        /// </summary>
        private void CreatePhotoDefaultImage()
        {
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string iCloudDefualtPhotoUrl = LanguageResManager.GetResourceValue("icloudNoteDefualtPhoto");
                if (_defaultPhotoImage == null)
                    _defaultPhotoImage = new BitmapImage(new Uri(iCloudDefualtPhotoUrl));

                if (TipsImg1 == null)
                    TipsImg1 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewPanoramic")));

                if (TipsImg2 == null)
                    TipsImg2 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewBurstsImg")));

                if (TipsImg3 == null)
                    TipsImg3 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewSlomo")));

                if (TipsImg4 == null)
                    TipsImg4 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewTimeLampes")));

                if (TipsImg5 == null)
                    TipsImg5 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewVideos")));

                if (TipsImg6 == null)
                    TipsImg6 = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewiCloud")));
            }));


        }

        /// <summary>
        /// Shows the video tip icon only for videos and hides it otherwise, then builds the hover
        /// text for the photo.
        /// </summary>
        private void MatchPhotoImage(iCloudPhotoItemModel icloudPhotoItemVM)
        {
            if (icloudPhotoItemVM.IsVideo)
            {
                icloudPhotoItemVM.TipImage = TipsImg5;//视频
                icloudPhotoItemVM.TipImageVisibility = Visibility.Visible;
            }
            else
                icloudPhotoItemVM.TipImageVisibility = Visibility.Collapsed;
            // Tooltip is the full name, a line break, then the localized size label and the size
            // formatted with two decimals.
            icloudPhotoItemVM.TipsContent = icloudPhotoItemVM.FullName + "\n" + LanguageResManager.GetResourceValue("List_Header_id_Size") + ": " + ToolsHelperView.GetFileSizeString(icloudPhotoItemVM.FileSize, 2, true);

        }

        /// <summary>
        /// Gives a new item model a thumbnail by copying it from an already loaded CloudPhotoList
        /// entry with the same RecordName, and falls back to the placeholder image.
        /// </summary>
        private void SetPhotoThumbSource(iCloudPhotoItemModel icloudPhotoItemVM)
        {
            bool isDefaultSource = true;
            if (CloudPhotoList != null && CloudPhotoList.Count > 0)
            {
                iCloudPhotoItemModel photoItem = null;
                for (int i = 0; i < CloudPhotoList.Count; i++)
                {
                    // Stops at the first entry whose RecordName matches; later duplicates are
                    // never examined.
                    if (i < CloudPhotoList.Count && CloudPhotoList[i].RecordName == icloudPhotoItemVM.RecordName)
                    {
                        photoItem = CloudPhotoList[i];
                        break;
                    }
                }
                if (photoItem != null && photoItem.ImgDataByte != null)
                {
                    try
                    {
                        // The bytes are copied into a new array of the same length, so the new
                        // item does not share the source's buffer.
                        byte[] tmp = photoItem.ImgDataByte;
                        var tmpList = new List<Byte>(tmp);
                        byte[] sourceData = new byte[tmp.Length];
                        tmpList.CopyTo(sourceData, 0);
                        icloudPhotoItemVM.ImgDataByte = sourceData;
                        // When there is no application this returns at once, so the item gets
                        // neither the copied nor the placeholder image.
                        if (Application.Current == null) return;
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // The bitmap is cloned on the UI thread so each item holds its own
                            // BitmapSource; if this throws, the catch logs it and the placeholder
                            // is used instead.
                            BitmapSource cloneSource = photoItem.PhotoThumbSource.Clone();
                            icloudPhotoItemVM.PhotoThumbSource = cloneSource;
                        }));
                        isDefaultSource = false;
                    }
                    catch (Exception e)
                    {
                        isDefaultSource = true;
                        LogMessager.WriteInfo("Get photo image thum exception:" + e.Message);
                    }
                }
            }
            // Reached when the list is empty, no match was found, the match had no bytes, or
            // copying failed.
            if (isDefaultSource)
            {
                if (Application.Current == null) return;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    icloudPhotoItemVM.PhotoThumbSource = _defaultPhotoImage;
                }));
            }
        }
        #endregion

        /// <summary>
        /// 转换试图
        /// </summary>
        public void SwitchListView(bool _isToListView)
        {
            // true shows the detail list and hides thumbnails; false does the reverse.
            if (_isToListView)
            {
                iCloudDetailViewVisibility = System.Windows.Visibility.Visible;
                iCloudThumbnailViewVisibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                iCloudDetailViewVisibility = System.Windows.Visibility.Collapsed;
                iCloudThumbnailViewVisibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Loads thumbnails on a new background thread for indices from startIndex up to but not
        /// including endIndex; for example (0, 40) covers items 0 to 39.
        /// </summary>
        private void GetFront40PhotosThumbnail(int startIndex, int endIndex)
        {
            new Thread(new ThreadStart(() =>
            {
                for (int i = startIndex; i < endIndex; i++)
                {
                    // The list may be shorter than the range; with 25 items and range (0, 40) the
                    // loop ends after index 24.
                    if (i >= CloudPhotoList.Count)
                        break;
                    // Items that already have bytes are skipped, so calling this again only
                    // fetches thumbnails still missing.
                    if (CloudPhotoList[i].ImgDataByte == null)
                        GetPhotoThumbnail(CloudPhotoList[i]);
                }
            })) { Name = "GetFront40PhotosThread" }.Start();
        }
        /// <summary>
        /// Downloads one JPEG thumbnail and sets it on the item; it returns quietly at the first
        /// missing piece, such as the master record, its fields, the thumbnail resource or its URL.
        /// </summary>
        public void GetPhotoThumbnail(iCloudPhotoItemModel photoItem)
        {
            if (photoItem == null) return;
            // Non-null bytes mark the thumbnail as already loaded.
            if (photoItem.ImgDataByte != null) return;
            PhotoRecordModel PhotoRecord = photoItem.PhotoRecord;
            if (PhotoRecord != null)
            {
                if (PhotoRecord.MasterRecordItem == null) return;
                PhotoFieldsModel photo = PhotoRecord.MasterRecordItem.fields;
                if (photo == null) return;
                if (photo.resJPEGThumbRes == null || photo.resJPEGThumbRes.value == null) return;
                var phto = photo.resJPEGThumbRes.value;
                string downloadURL = phto.downloadURL;
                if (string.IsNullOrEmpty(downloadURL)) return;
                // Blocking request on the calling thread, which is why GetFront40PhotosThumbnail
                // runs this on a worker thread.
                byte[] data = CloudClient.GetRequestiCloudData(downloadURL);//请求缩略图图片
                if (data != null)
                {
                    if (_photoAccess == null) return;
                    // The stored bytes are what _photoAccess returns, not the raw download, and a
                    // null result leaves the item retryable.
                    photoItem.ImgDataByte = _photoAccess.GetThumbnailDataFromStream(data, false);
                    if (photoItem.ImgDataByte != null)
                    {
                        if (Application.Current == null) return;
                        // The BitmapSource is built on the UI thread because the view binds to
                        // PhotoThumbSource.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                photoItem.PhotoThumbSource = ImageHelper.ConvertBytesToBitmapSource(photoItem.ImgDataByte);
                            }
                            catch (Exception ex)
                            {
                                // Clearing the bytes after a failed conversion makes the item look
                                // unloaded again, so a later thumbnail pass retries it.
                                photoItem.ImgDataByte = null;//继续load
                                LogMessager.WriteInfo("create thumbnail photo fail" + ex.ToString());
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// 全选反选
        /// </summary>
        public bool? CheckAllCheckBox()
        {
            // Returns the state for a select-all checkbox: true when every photo is selected, null
            // when only some are, and false when none are or the list is empty or null; for
            // example 3 of 10 selected gives null.
            bool? result = false;
            if (CloudPhotoList != null && CloudPhotoList.Count > 0)
            {
                int photoCount = 0, selectCount = 0;
                foreach (var item in CloudPhotoList)
                {
                    photoCount++;
                    if (item.IsSelected)
                        selectCount++;
                }
                // selectCount can never exceed photoCount, so this is true only when every item
                // counted is selected.
                if (selectCount >= photoCount)
                {
                    result = true;
                }
                else if (selectCount > 0)
                {
                    result = null;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Whole-category export is a no-op for photos.
        /// </summary>
        public override void ExportData(bool isAllExport)
        {
        }

        /// <summary>
        /// 导出照片
        /// </summary>
        /// <param name="albumPhotoVM"></param>
        /// <param name="exportPhotos"></param>
        /// <param name="exportPath"></param>
        private void OnCommandExportPhotoMethod(AlbumPhotoViewModel albumPhotoVM, List<iCloudPhotoItemModel> exportPhotos, string exportPath)
        {
            // Downloads the given photos into a subfolder of exportPath named after the album; a
            // null or empty list returns before anything is logged.
            if (exportPhotos == null || exportPhotos.Count == 0)
                return;
            LogMessager.WriteInfo(string.Format("Transfer iCloud {0} - {1} to pc start!", icloudDataItem.MenuItemName, albumPhotoVM.AlbumName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), icloudDataItem.MenuItemName));
            if (exportPhotos != null && exportPhotos.Count() > 0)
            {
                SingleTransfer st = SingleTransfer.GetInstance();
                // The album name is passed through CorrectFileName before it becomes a folder
                // name, and the folder is created when missing.
                string albumFolderName = Tools.CorrectFileName(albumPhotoVM.AlbumName);
                exportPath = Path.Combine(exportPath, albumFolderName);
                if (!Directory.Exists(exportPath))
                    Directory.CreateDirectory(exportPath);
                foreach (var photo in exportPhotos)
                {
                    if (IsSkip) break;
                    CheckSuspendThread();
                    OnTransferFileInfoEvent(photo.FullName);
                    string fileName = "";
                    string extName = "";
                    // The base name comes from the corrected full name but the extension from the
                    // raw name; a name with no extension gets ".jpg".
                    if (!string.IsNullOrEmpty(photo.FullName))
                    {
                        fileName = Tools.CorrectFileName(photo.FullName);
                        fileName = Path.GetFileNameWithoutExtension(fileName);
                        extName = Path.GetExtension(photo.FullName);
                        if (string.IsNullOrEmpty(extName))
                            extName = ".jpg";
                    }
                    else
                    {
                        // Photos without a name are saved under their millisecond timestamp with
                        // ".jpg".
                        fileName = photo.DateTimeSpan.ToString();
                        extName = ".jpg";
                    }
                    // SingleTransfer.CreatFilePath builds the target path from folder, base name
                    // and extension.
                    string savePath = st.CreatFilePath(exportPath, fileName, extName);
                    // The progress handler is attached only for the length of this one download
                    // and removed right after it, so events reach it only during the download.
                    CloudClient.CloudPhotoProgressEvent += CloudClient_CloudPhotoProgressEvent;
                    if (CloudClient.DonwloadPhotoToLoaction(savePath, photo.OriginalDownloadURL, photo.FileSize))
                    {
                        // HEIC files are handed to HEIFHelper.Heic2Jpg after download; the path it
                        // returns is not used here, and the creation time below is applied to
                        // savePath.
                        if (extName.ToLower().Equals(".heic"))
                        {
                            HEIFHelper.Heic2Jpg(extName, savePath, fileName, exportPath);
                        }
                        if (File.Exists(savePath))
                        {
                            if (photo.CreateDateTime.HasValue)
                            {
                                FileInfo newFile = new FileInfo(savePath);
                                newFile.CreationTime = photo.CreateDateTime.Value;
                            }
                        }
                        // Only successful downloads add to successCount, but the progress
                        // bookkeeping below advances for every photo.
                        successCount++;
                    }
                    // Adding 100 per photo lets the progress handler treat each photo as one
                    // hundred percent points.
                    progressCache += 100;
                    CloudClient.CloudPhotoProgressEvent -= CloudClient_CloudPhotoProgressEvent;
                    downloadNum++;
                }
                // The client's cancel flag is cleared after the loop so a cancel raised by
                // StopThread does not carry into the next operation.
                CloudClient.IsCancel = false;
            }
            LogMessager.WriteInfo(string.Format("Success transfer iCloud {0} - {1} to pc, success count: {2}", icloudDataItem.MenuItemName, albumPhotoVM.AlbumName, successCount));
        }

        /// <summary>
        /// Turns a per-photo percentage into an overall fraction between 0 and 1 for the export to
        /// PC.
        /// </summary>
        private void CloudClient_CloudPhotoProgressEvent(double Percentage)
        {
            double pos = 0d;
            if (downloadNum > 0)
            {
                pos = progressCache + Percentage;
            }
            else pos = Percentage;
            // totalCount here is the class-level value, not the local in LoadiCloudData; with
            // totalCount 4, two photos done (progressCache 200) and the third at 50, the result is
            // 250 / 400 = 0.625.
            var mValue = pos / (totalCount * 100);
            this.OnTransferProgressEvent(mValue);
        }

        /// <summary>
        /// 获取当前页面勾选的数据长度
        /// </summary>
        public override int GetSelectCount()
        {
            // Counts checked photos in CloudPhotoList and stores them in SelectPhotos for later
            // operations; the query result is never null, so only the count decides the branch.
            var result = from c in this.CloudPhotoList
                         where c.IsSelected == true
                         select c;
            // With nothing selected it returns 0 and leaves SelectPhotos as it was.
            if (result != null && result.Count() > 0)
            {
                SelectPhotos = result.ToList();
                return SelectPhotos.Count;
            }
            return 0;
        }
        #region 线程控制
        /// <summary>
        /// Sets the pause flag on this model and on any running Android import, calling
        /// CheckSuspendThread on each right after setting it.
        /// </summary>
        public override void SuspendThread()
        {
            IsSuspend = true;
            CheckSuspendThread();
            if (androidImportViewModel != null)
            {
                androidImportViewModel.IsSuspend = true;
                androidImportViewModel.CheckSuspendThread();
            }
        }
        /// <summary>
        /// Clears the pause flag and calls ResetThread on this model and on any running Android
        /// import.
        /// </summary>
        public override void BeginSetThread()
        {
            IsSuspend = false;
            ResetThread();
            if (androidImportViewModel != null)
            {
                androidImportViewModel.IsSuspend = false;
                androidImportViewModel.ResetThread();
            }
        }
        /// <summary>
        /// Cancels both the iCloud download and the Android import; IsSkip is set before the pause
        /// is cleared and ResetThread runs, so a loop that continues past CheckSuspendThread
        /// already sees the skip at its next IsSkip check.
        /// </summary>
        public override void StopThread()
        {
            IsSkip = true;
            if (CloudClient != null)
            {
                CloudClient.IsCancel = true;
                CloudClient.CancelPhotoCloudOpertion();
            }
            IsSuspend = false;
            ResetThread();
            if (androidImportViewModel != null)
            {
                androidImportViewModel.IsSkip = true;
                androidImportViewModel.IsSuspend = false;
                androidImportViewModel.ResetThread();
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Refresh, add, delete and modify are no-ops for iCloud photos.
        /// </summary>
        public override void RefreshData()
        {
        }

        public override void AddData()
        {
        }

        public override void DeleteData()
        {
        }

        public override void ModifyData()
        {
        }

        #region 存到android设备
        /// <summary>
        /// Copies every album in AlbumCollection to an Android device: the first pass loads each
        /// album's photo list and totals, the second downloads each album into a temp folder and
        /// imports it before moving to the next album.
        /// </summary>
        public override void ExportToAndroid(ARDeviceInfo androidDevice)
        {
            // All counters are reset so progress and result counts start from zero on every
            // transfer.
            this.SuccessCount = 0;
            this.TotalCount = 0;
            transferTotalCount = 0d;
            currentTransferCount = 0d;
            downloadDiskSpaceErrorCount = 0;
            string tempPath = Path.GetTempPath();
            string OriginalsTempPath;
            SingleTransfer st = SingleTransfer.GetInstance();
            MenuItemCategory photoCategory = MenuItemCategory.PhotoLibrary;
            // The temp folder is named after the enum value, so it is PhotoLibrary under the
            // system temp path; leftovers are deleted, errors from that delete are swallowed, and
            // the folder is created again.
            OriginalsTempPath = Path.Combine(tempPath, photoCategory.ToString());//临时文件夹
            if (Directory.Exists(OriginalsTempPath))
            {
                try
                {
                    Directory.Delete(OriginalsTempPath, true);
                }
                catch
                {
                }
            }
            Directory.CreateDirectory(OriginalsTempPath);
            string tmpAlbumName;
            foreach (var item in AlbumCollection)
            {
                if (IsSkip)
                {
                    resultData.AddSkipToCollection(string.Format(LanguageResManager.GetResourceValue("TransferFailedResult_Album"), item.AlbumName),
                            LanguageResManager.GetResourceValue("TransferFailedResult_Canceled"));
                    break;
                }
                tmpAlbumName = item.AlbumName;
                // Names over 18 characters are cut to 17 plus "..."; a 20-character name shows as
                // 20 characters, and an 18-character name is shown unchanged.
                if (tmpAlbumName.Length > 18)
                {
                    tmpAlbumName = item.AlbumName.Substring(0, 17) + "...";
                }
                tmpAlbumName = string.Format(LanguageResManager.GetResourceValue("Transfer_ToAndroid_GetAlbumData"), tmpAlbumName);
                OnTransferFileInfoEvent(tmpAlbumName);
                CheckSuspendThread();
                // Loads this album's records into item models so the second pass has ChildItem to
                // download.
                GetAlbumChild(item);
                // The totals use the album's reported AlbumCount, not the number of items kept
                // after videos are filtered, so they can be larger than what is actually sent.
                this.transferTotalCount += item.AlbumCount;
                this.TotalCount += item.AlbumCount;
            }
            // A cancel during loading skips the download pass entirely.
            if (!IsSkip)
            {
                foreach (var item in AlbumCollection)
                {
                    if (IsSkip)
                    {
                        resultData.AddSkipToCollection(string.Format(LanguageResManager.GetResourceValue("TransferFailedResult_Album"), item.AlbumName),
                               LanguageResManager.GetResourceValue("TransferFailedResult_Canceled"));
                        break;
                    }
                    CheckSuspendThread();
                    // Downloads the album into its own subfolder of the temp folder and returns
                    // the paths of files ready for import.
                    List<string> paths = GetPhotoData(item, OriginalsTempPath);//照片各种分类
                    if (paths != null && paths.Count > 0 && !IsSkip)
                    {
                        List<ImportAndroidTempData> tempImportDatas = new List<ImportAndroidTempData>();
                        var importItem = new ImportAndroidTempData();
                        importItem.IsiCloudData = true;
                        importItem.ItemCategory = MenuItemCategory.PhotoLibrary;
                        importItem.ImportDatas = paths;
                        tempImportDatas.Add(importItem);
                        // A fresh import model is made per album and kept in the field, so the
                        // thread-control methods act on the album being imported now.
                        this.androidImportViewModel = new AndroidImportViewModel(tempImportDatas, androidDevice);
                        this.androidImportViewModel.ImportDownLoadCompletedEvent += AndroidImportViewModel_ImportDownLoadCompletedEvent;
                        this.androidImportViewModel.ImportDownLoadProgressValueEvent += AndroidImportViewModel_ImportDownLoadProgressValueEvent;
                        this.androidImportViewModel.ImportDownLoadErrorEvent += AndroidImportViewModel_ImportDownLoadErrorEvent;
                        this.androidImportViewModel.ImportDownLoadMessageEvent += AndroidImportViewModel_ImportDownLoadMessageEvent;
                        // The handlers are detached and SuccessCount is read as soon as
                        // StartProgress returns; events raised after that point would not reach
                        // this instance.
                        this.androidImportViewModel.StartProgress();
                        this.androidImportViewModel.ImportDownLoadCompletedEvent -= AndroidImportViewModel_ImportDownLoadCompletedEvent;
                        this.androidImportViewModel.ImportDownLoadProgressValueEvent -= AndroidImportViewModel_ImportDownLoadProgressValueEvent;
                        this.androidImportViewModel.ImportDownLoadErrorEvent -= AndroidImportViewModel_ImportDownLoadErrorEvent;
                        this.androidImportViewModel.ImportDownLoadMessageEvent -= AndroidImportViewModel_ImportDownLoadMessageEvent;
                        this.SuccessCount += androidImportViewModel.SuccessCount;
                    }
                }
            }
        }

        /// <summary>
        /// Fills ChildItem for one album using its stored query settings; the total returned by
        /// reference is discarded, and ChildItem becomes null when no records come back.
        /// </summary>
        private void GetAlbumChild(AlbumPhotoViewModel albumPhoto)
        {
            int totalCount = 0;
            List<PhotoRecordModel> photoRecords = CloudClient.ReadPhotosData(albumPhoto.AlbumCount, albumPhoto.QueryName, albumPhoto.QueryType, albumPhoto.SortType, ref totalCount);
            albumPhoto.ChildItem = CommonPhotoVoluation(albumPhoto, photoRecords);
        }

        /// <summary>
        /// Forwards the import's status text unchanged to the transfer window.
        /// </summary>
        private void AndroidImportViewModel_ImportDownLoadMessageEvent(string message)
        {
            this.OnTransferFileInfoEvent(message);
        }

        /// <summary>
        /// Import errors are not acted on here.
        /// </summary>
        private void AndroidImportViewModel_ImportDownLoadErrorEvent()
        {
        }

        /// <summary>
        /// Maps one file's percentage onto the whole transfer, returning a value from 0 to 100.
        /// </summary>
        private void AndroidImportViewModel_ImportDownLoadProgressValueEvent(double progressValue, bool isTransferToDevice)
        {
            // With transferTotalCount 200, 50 files done and the current file at 40, this gives
            // (50 + 0.4) / 200 * 100 = 25.2; a total of 0 gives Infinity or NaN, since double
            // division does not throw.
            progressValue = (currentTransferCount + (progressValue / 100)) / transferTotalCount * 100.0;
            this.OnTransferProgressEvent(progressValue);
        }

        /// <summary>
        /// Each completed file advances the base of the progress formula by one.
        /// </summary>
        private void AndroidImportViewModel_ImportDownLoadCompletedEvent()
        {
            currentTransferCount++;
        }

        /// <summary>
        /// Downloads an album's ChildItem into a subfolder of savePath and returns the local paths
        /// to import; a null or empty ChildItem yields an empty list, never null.
        /// </summary>
        private List<string> GetPhotoData(AlbumPhotoViewModel albumPhoto, string savePath)
        {
            List<string> result = new List<string>();
            List<iCloudPhotoItemModel> selectItems = albumPhoto.ChildItem;
            if (selectItems != null && selectItems.Count > 0)
            {
                if (!string.IsNullOrEmpty(albumPhoto.AlbumName))
                {
                    // Without an album name, files go straight into savePath.
                    savePath = Path.Combine(savePath, Tools.CorrectFileName(albumPhoto.AlbumName));
                    Directory.CreateDirectory(savePath);
                }
                foreach (var photo in selectItems)
                {
                    // Files over 200 MiB (209,715,200 bytes) trigger a confirmation; a true answer
                    // from the window skips only that photo and records it as canceled.
                    if (photo.FileSize > (200 * 1024 * 1024))
                    {
                        var sizeTip = string.Format(LanguageResManager.GetResourceValue("Transfer_ToAndroid_BigFileTip"), ToolsHelperView.GetFileSizeString(photo.FileSize, 2, false));
                        if (ToolsHelperView.OpenConfirmWindow(sizeTip, ButtonType.YesNO, false, "", ImageType.Alert))
                        {
                            resultData.AddSkipToCollection(photo.FullName, LanguageResManager.GetResourceValue("TransferFailedResult_Canceled"));
                            continue;
                        }
                    }
                    // On cancel the current photo is recorded as canceled and the loop ends;
                    // photos after it are not recorded.
                    if (IsSkip)
                    {
                        resultData.AddSkipToCollection(photo.FullName, LanguageResManager.GetResourceValue("TransferFailedResult_Canceled"));
                        break;
                    }
                    // After three failures reported with error code "112" the rest of the album is
                    // abandoned; the count is not reset between albums, so later albums stop at
                    // their first photo.
                    if (downloadDiskSpaceErrorCount > 2)
                    {
                        resultData.AddSkipToCollection(photo.FullName, LanguageResManager.GetResourceValue("Ex_Op_NoDiskSpaceSkip_ToPCiTunes"));
                        break;
                    }
                    CheckSuspendThread();
                    string fileName = "";
                    string extName = "";
                    if (!string.IsNullOrEmpty(photo.FullName))
                    {
                        fileName = Tools.CorrectFileName(photo.FullName);
                        fileName = Path.GetFileNameWithoutExtension(fileName);
                        extName = Path.GetExtension(photo.FullName);
                        if (string.IsNullOrEmpty(extName))
                            extName = ".jpg";
                    }
                    else
                    {
                        fileName = photo.DateTimeSpan.ToString();
                        extName = ".jpg";
                    }
                    // Shortened display name used in status lines, cut to 17 characters plus "..."
                    // when longer; the progress handler reads it during the download.
                    currentOperationName = fileName;
                    if (fileName.Length > 17)
                    {
                        currentOperationName = fileName.Substring(0, 17) + "...";
                    }
                    OnTransferFileInfoEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_ToAndroid_DownloadItem"), currentOperationName, "00.00"));
                    string savePathName = SingleTransfer.GetInstance().CreatFilePath(savePath, fileName, extName);
                    // A file already at the target path is reported as 100.00 and reused without
                    // downloading again.
                    if (File.Exists(savePathName))
                    {
                        OnTransferFileInfoEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_ToAndroid_DownloadItem"), currentOperationName, "100.00"));
                        result.Add(savePathName);
                    }
                    else
                    {
                        // Progress and error handlers are attached only for this download, so the
                        // error code read below comes from this photo's attempt.
                        CloudClient.CloudPhotoProgressEvent += iCloudPhotoDwonloadProgressEvent;
                        CloudClient.DownloadErrorEvent += iCloudPhotoDwonloadErrorEvent;
                        bool isDownSuccess = CloudClient.DonwloadPhotoToLoaction(savePathName, photo.OriginalDownloadURL, photo.FileSize);
                        CloudClient.CloudPhotoProgressEvent -= iCloudPhotoDwonloadProgressEvent;
                        CloudClient.DownloadErrorEvent -= iCloudPhotoDwonloadErrorEvent;
                        if (isDownSuccess)
                        {
                            if (extName.ToLower().Equals(".heic"))
                            {
                                // HEIC files are converted after download, and the returned path
                                // replaces the original when it is non-empty so the converted file
                                // is the one imported.
                                string tmpPath = HEIFHelper.Heic2Jpg(extName, savePathName, fileName, savePath);
                                if (!string.IsNullOrEmpty(tmpPath))
                                    savePathName = tmpPath;
                            }
                            if (File.Exists(savePathName))
                            {
                                if (photo.CreateDateTime.HasValue)
                                {
                                    FileInfo newFile = new FileInfo(savePathName);
                                    newFile.CreationTime = photo.CreateDateTime.Value;
                                }
                            }
                            result.Add(savePathName);
                        }
                        else
                        {
                            // Only error code "112" counts toward the abandon limit; other
                            // failures just leave the photo out of the result.
                            if (currentDownloadErrorMessage == "112")
                            {
                                downloadDiskSpaceErrorCount++;
                            }
                            // The code is cleared after each failure so the next photo does not
                            // inherit it.
                            currentDownloadErrorMessage = "";
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Stores the download error text for GetPhotoData to read once the download call returns.
        /// </summary>
        private void iCloudPhotoDwonloadErrorEvent(string message)
        {
            currentDownloadErrorMessage = message;
        }

        /// <summary>
        /// Shows the current file's download percentage, formatted like 07.50, next to its
        /// shortened name.
        /// </summary>
        private void iCloudPhotoDwonloadProgressEvent(double Percentage)
        {
            OnTransferFileInfoEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_ToAndroid_DownloadItem"), currentOperationName, Percentage.ToString("00.00")));
        }

        /// <summary>
        /// 处理照片名字，量产数组
        /// </summary>
        /// <param name="albumPhotoVM"></param>
        /// <param name="photoRecords"></param>
        private List<iCloudPhotoItemModel> CommonPhotoVoluation(AlbumPhotoViewModel albumPhotoVM, List<PhotoRecordModel> photoRecords)
        {
            List<iCloudPhotoItemModel> result = new List<iCloudPhotoItemModel>();
            // Returns null, not an empty list, when there are no records; GetPhotoData handles
            // both.
            if (photoRecords == null || photoRecords.Count == 0)
                return null;
            foreach (var photo in photoRecords)
            {
                iCloudPhotoItemModel icloudPhotoItemVM = new iCloudPhotoItemModel(photo);
                if (icloudPhotoItemVM != null)
                {
                    #region 创建时间
                    try
                    {
                        // DateTimeSpan keeps the raw millisecond value, while the record's own
                        // timestamp is overwritten with seconds before conversion; for example
                        // 5000 ms is stored as 5 seconds after the epoch.
                        if (photo.created != null && photo.created.timestamp > 0)
                        {
                            icloudPhotoItemVM.DateTimeSpan = photo.created.timestamp;
                            photo.created.timestamp = photo.created.timestamp / 1000;
                            DateTime datetime = ToolsHelperView.GetDateTimeFromTimeStamp1970(photo.created.timestamp, 0);
                            icloudPhotoItemVM.CreateDateTime = datetime;
                            icloudPhotoItemVM.CreateDate = datetime.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                    }
                    #endregion
                    PhotoRecordModel masterRecord = photo.MasterRecordItem;
                    PhotoFieldsModel fields = (masterRecord != null) ? masterRecord.fields : null;
                    if (fields != null)
                    {
                        if (fields.resOriginalFileType != null && fields.resOriginalFileType.value != null)
                        {
                            string originalType = fields.resOriginalFileType.value;
                            // Movies are skipped before the item is added, so the result can hold
                            // fewer items than AlbumCount.
                            if (!string.IsNullOrEmpty(originalType) && originalType.Contains("movie"))
                            {
                                continue;
                            }
                        }
                        // Missing width or height fields leave the dimension at 0.
                        icloudPhotoItemVM.OrgWidth = fields.resOriginalWidth != null ? fields.resOriginalWidth.value : 0;
                        icloudPhotoItemVM.OrgHeigth = fields.resOriginalHeight != null ? fields.resOriginalHeight.value : 0;
                        string fileName = fields.filenameEnc != null ? fields.filenameEnc.value : "";
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            // The name arrives Base64-encoded and is decoded as UTF-8; invalid
                            // Base64 throws FormatException, which is outside the try above and
                            // leaves this method.
                            string tempStr = Encoding.UTF8.GetString(Convert.FromBase64String(fileName));
                            icloudPhotoItemVM.FullName = tempStr;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                icloudPhotoItemVM.FileName = Tools.CorrectFileName(tempStr);
                                // FileName ends up as the decoded name without its extension,
                                // overwriting the corrected name set on the line before.
                                icloudPhotoItemVM.FileName = Path.GetFileNameWithoutExtension(tempStr);
                            }
                            else
                            {
                                // A name that decodes to empty falls back to the millisecond
                                // timestamp text.
                                icloudPhotoItemVM.FileName = icloudPhotoItemVM.DateTimeSpan.ToString();
                            }
                        }
                        // The original resource supplies the full-size download URL and byte size
                        // used by both export paths and the 200 MiB check.
                        if (fields.resOriginalRes != null && fields.resOriginalRes.value != null)
                        {
                            icloudPhotoItemVM.OriginalDownloadURL = fields.resOriginalRes.value.downloadURL;
                            icloudPhotoItemVM.FileSize = fields.resOriginalRes.value.size;
                        }
                    }
                    // Records without master fields are still added, but without name, URL or
                    // size.
                    result.Add(icloudPhotoItemVM);

                }
            }

            return result;
        }

        #region 转移android
        /// <summary>
        /// State for the Android transfer: the import model of the album being sent, the file
        /// totals for progress, the "112" failure count, the shortened name shown in status lines
        /// and the last download error code.
        /// </summary>
        private AndroidImportViewModel androidImportViewModel;
        private double transferTotalCount;
        private double currentTransferCount;
        private int downloadDiskSpaceErrorCount;
        private string currentOperationName;
        private string currentDownloadErrorMessage;
        #endregion
        #endregion
    }
}
