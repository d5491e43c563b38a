/*
 * Presents and transfers the video-type albums of an iCloud photo library. LoadiCloudData reads
 * the album list, keeps the records whose recordName contains "Video", "Timelapse" or "Slomo", and
 * shows them as AlbumPhotoViewModel entries. Choosing an album runs ChangeAlbumGetPhotos on a
 * worker thread. It fills CloudPhotoList from cachesPhotoDict or from CloudClient.ReadPhotosData,
 * then starts four more threads that fetch thumbnails for the first 40 items. ExportData downloads
 * the selected items, or all of them, into one folder per album on the PC. ExportToAndroid
 * downloads them into a temporary folder and hands each album's files to an
 * AndroidImportViewModel, while the shared IsSkip, IsSuspend and CloudClient.IsCancel flags let
 * StopThread, SuspendThread and BeginSetThread steer a running transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using AndroidTransfer.Model;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ControlViewModel;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using System.Windows.Media.Imaging;
using AndroidTransfer.iCloud;
using System.Threading;
using AndroidTransfer.iCloud.Model;
using System.Windows;
using ToolsHelper.Tool;
using CalrivioLib.Parsers.Photo;
using ToolsHelper.PhotoTool;
using CommonModelLibrary.Model;

namespace ralviTo.ViewModel.iCloudViewModel
{
    /// <summary>
    /// icloud照片
    /// </summary>
    public class iCloudPhotoVideoViewModel : CloudBaseViewModel
    {
        /// <summary>
        /// Placeholder that SetPhotoThumbSource assigns to an item's PhotoThumbSource when no shown
        /// item with the same RecordName has a loaded thumbnail to copy.
        /// </summary>
        private BitmapImage _defaultPhotoImage = null;
        /// <summary>
        /// True while an album load started by ChangeAlbumGetPhotos is running; that method returns
        /// at once while it is set, and the finally block of its thread clears it.
        /// </summary>
        public bool IsRefreshLoad { get; set; }
        /// <summary>
        /// Turns a downloaded JPEG thumbnail response into the bytes kept in ImgDataByte; it is
        /// created once in the constructor and used by GetPhotoThumbnail from several thumbnail
        /// threads at once.
        /// </summary>
        private PhotoDataAccess _photoAccess = null;
        /// <summary>
        /// Tile width for the photo grid, 175 until a caller sets it; the setter raises the change
        /// notification so the bound view resizes.
        /// </summary>
        private double _vwpItemWidth = 175;
        public double VwpItemWidth
        {
            get { return _vwpItemWidth; }
            set
            {
                _vwpItemWidth = value;
                base.OnPropertyChanged("VwpItemWidth");
            }
        }

        /// <summary>
        /// Tile height, paired with VwpItemWidth and also 175 by default.
        /// </summary>
        private double _vwpItemHeight = 175;
        public double VwpItemHeight
        {
            get { return _vwpItemHeight; }
            set
            {
                _vwpItemHeight = value;
                base.OnPropertyChanged("VwpItemHeight");
            }
        }

        private bool _isListViewEnable = true;
        /// <summary>
        /// Setting this also copies the value to IsListItemEnable of every album in
        /// VideoAlbumCollection, so the album list is disabled while ChangeAlbumGetPhotos loads and
        /// enabled again when it ends.
        /// </summary>
        public bool IsListViewEnable
        {
            get { return _isListViewEnable; }
            set
            {
                _isListViewEnable = value;
                base.OnPropertyChanged("IsListViewEnable");

                SetAlbumItemEnableStatus(_isListViewEnable);
            }
        }

        /// <summary>
        /// Visibility of the notice shown when no video album is found; LoadiCloudData sets it
        /// Visible on each early exit and when no album record has fields.
        /// </summary>
        private Visibility _isHasPhotoAlbumData = Visibility.Collapsed;
        public Visibility IsHasPhotoAlbumData
        {
            get { return _isHasPhotoAlbumData; }
            set
            {
                _isHasPhotoAlbumData = value;
                base.OnPropertyChanged("IsHasPhotoAlbumData");
            }
        }

        /// <summary>
        /// One entry per video album built by LoadiCloudData; ExportData, ExportToAndroid and
        /// StatisticalData all walk this collection.
        /// </summary>
        private ObservableCollection<AlbumPhotoViewModel> _videoAlbumCollection = new ObservableCollection<AlbumPhotoViewModel>();
        public ObservableCollection<AlbumPhotoViewModel> VideoAlbumCollection
        {
            get { return _videoAlbumCollection; }
            set
            {
                _videoAlbumCollection = value;
                base.OnPropertyChanged("VideoAlbumCollection");
            }
        }

        /// <summary>
        /// Items already built for an album, keyed by the upper-cased second ':' segment of the
        /// album's RecordName, so "x:video" gives "VIDEO". ChangeAlbumGetPhotos and GetAlbumPhotos
        /// read it before calling ReadPhotosData and fill it afterwards; LoadiCloudData clears it.
        /// </summary>
        public Dictionary<string, List<iCloudPhotoItemModel>> cachesPhotoDict = new Dictionary<string, List<iCloudPhotoItemModel>>();
        /// <summary>
        /// Items of the album currently shown. It is cleared and filled on the UI thread;
        /// GetFront40PhotosThumbnail reads it through Dispatcher.Invoke, while SetPhotoThumbSource
        /// reads it without one.
        /// </summary>
        private ObservableCollection<iCloudPhotoItemModel> _cloudPhotoList = new ObservableCollection<iCloudPhotoItemModel>();
        public ObservableCollection<iCloudPhotoItemModel> CloudPhotoList
        {
            get { return _cloudPhotoList; }
            set
            {
                _cloudPhotoList = value;
                base.OnPropertyChanged("CloudPhotoList");
            }
        }

        /// <summary>
        /// Shared result store into which skipped and canceled entries are added for the transfer
        /// report.
        /// </summary>
        private ResultDataManager resultData = ResultDataManager.getInstence();
        /// <summary>
        /// Filled by GetSelectCount with the items selected in CloudPhotoList; when not exporting
        /// all, ExportData uses it to filter each album.
        /// </summary>
        private List<iCloudPhotoItemModel> SelectPhotos;
        /// <summary>
        /// Progress units from finished items in ExportData, 100 per item whether or not its
        /// download succeeded; CloudClient_CloudPhotoProgressEvent adds the current item's
        /// percentage to it.
        /// </summary>
        private double progressCache = 0;
        /// <summary>
        /// Number of items ExportData has attempted; it is raised together with progressCache.
        /// </summary>
        private int downloadNum = 0;
        /// <summary>
        /// Importer for the album being pushed to the Android device; ExportToAndroid replaces it
        /// for each album, and SuspendThread, BeginSetThread and StopThread reach it so they also
        /// steer the import.
        /// </summary>
        private AndroidImportViewModel androidImportViewModel;
        /// <summary>
        /// Item total over all albums for ExportToAndroid, used as the divisor of the Android
        /// progress formula.
        /// </summary>
        private double transferTotalCount = 0;
        /// <summary>
        /// Items the Android import has reported as completed, raised in
        /// AndroidImportViewModel_ImportDownLoadCompletedEvent.
        /// </summary>
        private double currentTransferCount = 0;
        /// <summary>
        /// Download failures in GetPhotoData whose reported error message was "112"; once it
        /// exceeds two, no further items are downloaded.
        /// </summary>
        private int downloadDiskSpaceErrorCount = 0;
        /// <summary>
        /// Short name of the file GetPhotoData is downloading, at most 17 characters plus "...",
        /// shown by iCloudPhotoDwonloadProgressEvent.
        /// </summary>
        private string currentOperationName;

        /// <summary>
        /// The category item is kept in icloudDataItem: ExportData uses its ItemCategory to find
        /// the export folder, and CommonExportMethod uses its MenuItemName for the transfer title.
        /// </summary>
        public iCloudPhotoVideoViewModel(iCloudClient icloudClient, MenuItemModel icloudCategory)
            : base(icloudClient)
        {
            icloudDataItem = icloudCategory;
            _photoAccess = new PhotoDataAccess();
        }

        /// <summary>
        /// Reads the album list from CloudClient, keeps the video-type albums, rebuilds
        /// VideoAlbumCollection on the UI thread and reports the summed item count through
        /// StatisticalDatas. Only the first batch of the returned data is used.
        /// </summary>
        public override void LoadiCloudData()
        {
            // The empty-album notice is hidden while loading; each exit below shows it again if
            // nothing is found.
            if (IsHasPhotoAlbumData == Visibility.Visible)
            {
                IsHasPhotoAlbumData = Visibility.Collapsed;
            }
            //获取文件列表数据
            iCloudPhotoAlbumRecords albumData = CloudClient.ReadPhotoAlbumData();
            // With no album data the notice is shown, and the count reported is the inherited
            // totalCount field, not a new sum.
            if (albumData == null)
            {
                IsHasPhotoAlbumData = Visibility.Visible;
                StatisticalDatas(totalCount, 0);
                return;
            }

            if (albumData.BatchDatas == null || albumData.BatchDatas.Count == 0)
            {
                IsHasPhotoAlbumData = Visibility.Visible;
                StatisticalDatas(totalCount, 0);
                return;
            }
            List<iCloudPhotoAlbumRecords.BatchRecords.AlbumRecordModel> albumList = albumData.BatchDatas.First().AlbumRecordData;
            if (albumList == null || albumList.Count == 0)
            {
                IsHasPhotoAlbumData = Visibility.Visible;
                StatisticalDatas(totalCount, 0);
                return;
            }

            // An album is kept when its recordName contains any of the three words, compared
            // case-sensitively, so "SlomoAlbum" matches and "slomo" does not.
            List<iCloudPhotoAlbumRecords.BatchRecords.AlbumRecordModel> VideoAlbumList = albumList.FindAll(r => r.recordName.Contains("Video") || r.recordName.Contains("Timelapse") || r.recordName.Contains("Slomo"));
            if (VideoAlbumList == null)
            {
                IsHasData = Visibility.Visible;
                StatisticalDatas(totalCount, 0);
                return;
            }

            //清除缓存
            if (this.cachesPhotoDict != null)
            {
                // Items cached for the previous album list are dropped, so every key is fetched
                // fresh after a reload.
                this.cachesPhotoDict.Clear();
            }

            // Without a running WPF application there is no dispatcher to build the collection on,
            // so the method stops with IsHasData Visible.
            if (Application.Current == null)
            {
                IsHasData = Visibility.Visible;
                return;
            }
            // VideoAlbumCollection is bound to the view, so it is rebuilt on the UI thread; Invoke
            // blocks the calling thread until this block has run.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (VideoAlbumCollection != null)
                {
                    VideoAlbumCollection.Clear();
                }

                // Local count that shadows the inherited totalCount; it sums AlbumCount over the
                // albums actually added.
                int totalCount = 0;
                if (this.VideoAlbumCollection != null)
                {
                    this.VideoAlbumCollection.Clear();
                }

                foreach (iCloudPhotoAlbumRecords.BatchRecords.AlbumRecordModel albumRecordModel in VideoAlbumList)
                {
                    // Records without fields are skipped, since AlbumCount is read from
                    // fields.itemCount.
                    if (albumRecordModel.fields != null)
                    {
                        AlbumPhotoViewModel albmPhotoVM = new AlbumPhotoViewModel(albumRecordModel);
                        albmPhotoVM.QueryName = "iCloud_PhotoVideoAlbum_DownLoadPhotoes";

                        // The label is chosen by the first word found, in the order Video,
                        // Timelapse, Slomo, so a recordName containing both "Video" and "Slomo"
                        // gets the Video label; the resource key is stored in _albumNameKey next
                        // to the resolved text.
                        if (albumRecordModel.recordName.Contains("Video"))
                        {
                            albmPhotoVM._albumNameKey = "MenuItem_id_29";
                            albmPhotoVM.AlbumName = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("MenuItem_id_29");
                        }
                        else if (albumRecordModel.recordName.Contains("Timelapse"))
                        {
                            albmPhotoVM._albumNameKey = "MenuItem_id_48";
                            albmPhotoVM.AlbumName = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("MenuItem_id_48");
                        }
                        else if (albumRecordModel.recordName.Contains("Slomo"))
                        {
                            albmPhotoVM._albumNameKey = "MenuItem_id_51";
                            albmPhotoVM.AlbumName = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("MenuItem_id_51");
                        }

                        albmPhotoVM.AlbumCount = albumRecordModel.fields.itemCount.value;
                        totalCount += albmPhotoVM.AlbumCount;
                        VideoAlbumCollection.Add(albmPhotoVM);
                    }
                }

                // IsHasData and IsHasPhotoAlbumData are set as opposites: an empty result shows
                // the empty notice and hides the data view, and any album does the reverse.
                if (VideoAlbumCollection.Count == 0)
                {
                    IsHasData = Visibility.Collapsed;
                    IsHasPhotoAlbumData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Visible;
                    IsHasPhotoAlbumData = Visibility.Collapsed;
                }
                StatisticalDatas(totalCount, 0);
            }));

            // Enables the album items again, which ChangeAlbumGetPhotos disables while it loads.
            IsListViewEnable = true;
        }

        /// <summary>
        /// Pushes the list-enabled flag down to every album item; a null or empty collection is
        /// left as is.
        /// </summary>
        private void SetAlbumItemEnableStatus(bool isEnable)
        {
            if (VideoAlbumCollection == null || VideoAlbumCollection.Count == 0)
            {
                return;
            }
            foreach (var listItem in VideoAlbumCollection)
            {
                listItem.IsListItemEnable = isEnable;
            }
        }

        /// <summary>
        /// 显示数据方法
        /// </summary>
        /// <param name="albumPhotoVM"></param>
        public void ChangeAlbumGetPhotos(AlbumPhotoViewModel albumPhotoVM)
        {
            // A second album click is ignored while a load is still running. IsRefreshLoad is set
            // before the worker thread starts and cleared when the thread ends.
            if (IsRefreshLoad)
            {
                return;
            }
            this.IsRefreshLoad = true;
            // The load runs on a named background thread so the UI stays responsive; the finally
            // block enables the album list and clears IsRefreshLoad on every way out, the early
            // returns included.
            Thread t = new Thread((ThreadStart)delegate
            {
                try
                {
                // The data area is hidden and the album list disabled until the load ends.
                if (IsHasData == Visibility.Visible)
                {
                    IsHasData = Visibility.Collapsed;
                }
                IsListViewEnable = false;

                string recordName = albumPhotoVM.RecordName;
                if (string.IsNullOrEmpty(recordName))
                {
                    return;
                }
                string[] splitRecord = recordName.Split(':');
                if (splitRecord == null || splitRecord.Length == 0)
                {
                    return;
                }

                if (Application.Current == null)
                {
                    return;
                }
                // The shown list is emptied on the UI thread before the new album's items are
                // read.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CreatePhotoDefaultImage();
                    //清除数据
                    if (CloudPhotoList != null)
                    {
                        CloudPhotoList.Clear();
                    }
                }));

                // The cache key is the upper-cased second segment of RecordName split on ':'; for
                // "a:b:c" it is "B".
                string key = splitRecord[1].ToUpper();
                if (string.IsNullOrEmpty(key))
                {
                    return;
                }

                int albumCount = 0;
                List<iCloudPhotoItemModel> albumPhotoItemList = new List<iCloudPhotoItemModel>();
                //读取数据
                List<iCloudPhotoItemModel> cachelItems = null;
                List<PhotoRecordModel> photoRecords = null;
                // A cached non-empty list is reused, and ReadPhotosData is called only when the
                // key has no items yet, sized by the album's AlbumCount.
                if (cachesPhotoDict.ContainsKey(key))
                {
                    cachelItems = cachesPhotoDict[key];
                }
                if (cachelItems == null || cachelItems.Count == 0)
                {
                    photoRecords = CloudClient.ReadPhotosData(albumPhotoVM.AlbumCount, "CPLAssetAndMasterInSmartAlbumByAssetDate", key, 0, ref albumCount);
                }

                if (cachelItems != null && cachelItems.Count() > 0)
                {
                    if (Application.Current == null)
                    {
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (CloudPhotoList != null)
                        {
                            CloudPhotoList.Clear();
                        }
                    }));
                    // Cached items are added one per Dispatcher.Invoke; each call waits until its
                    // add has run before the next item is sent.
                    foreach (var item in cachelItems)
                    {
                        if (Application.Current == null)
                        {
                            return;
                        }
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            CloudPhotoList.Add(item);
                        }));
                    }
                }
                else if (photoRecords != null && photoRecords.Count > 0)
                {
                    //缓存数据
                    foreach (PhotoRecordModel photoRecord in photoRecords)
                    {
                        // Each record becomes an item whose thumbnail is copied from an
                        // already-shown item with the same RecordName, when one exists, before its
                        // other fields are filled.
                        iCloudPhotoItemModel photoItem = new iCloudPhotoItemModel(photoRecord);
                        SetPhotoThumbSource(photoItem);
                        // created.timestamp is divided by 1000 inside the record itself before
                        // conversion, so 1500000000000 becomes 1500000000, and DateTimeSpan takes
                        // the divided value.
                        if (photoRecord.created != null && photoRecord.created.timestamp > 0)
                        {
                            photoRecord.created.timestamp = photoRecord.created.timestamp / 1000;
                            photoItem.DateTimeSpan = photoRecord.created.timestamp;
                            DateTime createTime = ToolsHelperView.GetDateTimeFromTimeStamp1970(photoRecord.created.timestamp);
                            photoItem.CreateDateTime = createTime;
                            photoItem.CreateDate = createTime.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        PhotoRecordModel masterRecordItem = photoRecord.MasterRecordItem;
                        PhotoFieldsModel photoFields = masterRecordItem != null ? masterRecordItem.fields : null;
                        if (photoFields != null)
                        {
                            photoItem.OrgWidth = photoFields.resOriginalWidth != null ? photoFields.resOriginalWidth.value : 0;
                            photoItem.OrgHeigth = photoFields.resOriginalHeight != null ? photoFields.resOriginalHeight.value : 0;

                            // The original file name arrives Base64-encoded and is decoded as
                            // UTF-8; FullName keeps it with its extension, FileName without.
                            string filenameVal = photoFields.filenameEnc != null ? photoFields.filenameEnc.value : "";
                            if (!string.IsNullOrEmpty(filenameVal))
                            {
                                string filename = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(filenameVal));
                                photoItem.FullName = filename;
                                if (!string.IsNullOrEmpty(filename))
                                {
                                    photoItem.FileName = Tools.CorrectFileName(filename);
                                    photoItem.FileName = Path.GetFileNameWithoutExtension(filename);
                                }
                                else
                                {
                                    photoItem.FileName = photoItem.DateTimeSpan.ToString();
                                }
                            }

                            // The original resource supplies the download URL and byte size that
                            // the export methods later pass to DonwloadPhotoToLoaction.
                            if (photoFields.resOriginalRes != null && photoFields.resOriginalRes.value != null)
                            {
                                photoItem.OriginalDownloadURL = photoFields.resOriginalRes.value.downloadURL;
                                photoItem.FileSize = photoFields.resOriginalRes.value.size;
                            }
                            photoItem.IsVideo = true;

                            // Tooltip text: the full name, then a line with the localized size
                            // label and the size formatted with two decimals.
                            photoItem.TipsContent = photoItem.FullName + "\n" + LanguageResManager.GetResourceValue("List_Header_id_Size") + ": " + ToolsHelperView.GetFileSizeString(photoItem.FileSize, 2, true);
                        }

                        albumPhotoItemList.Add(photoItem);

                        //缓存 用在浏览时避免多次请求
                        if (cachesPhotoDict.ContainsKey(key))
                        {
                            // The same list object is stored under the key on every pass, so the
                            // cache holds the growing list and any reader sees all items added so
                            // far.
                            cachesPhotoDict[key] = albumPhotoItemList;
                        }
                        else
                        {
                            // KeyName is set only when the key is first added to the cache.
                            albumPhotoVM.KeyName = key;
                            cachesPhotoDict.Add(key, albumPhotoItemList);
                        }
                    }

                    if (Application.Current == null)
                    {
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (CloudPhotoList != null)
                        {
                            CloudPhotoList.Clear();
                        }
                    }));
                    foreach (var item in albumPhotoItemList)
                    {
                        if (Application.Current == null)
                        {
                            return;
                        }
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            CloudPhotoList.Add(item);
                        }));
                    }
                }

                // With items present, four threads fetch thumbnails for indices 0–9, 10–19, 20–29
                // and 30–39; with 25 items, the third thread stops after index 24 and the fourth
                // stops at once.
                if (CloudPhotoList != null && CloudPhotoList.Count > 0)
                {
                    IsHasData = Visibility.Collapsed;
                    GetFront40PhotosThumbnail(0, 10);
                    GetFront40PhotosThumbnail(10, 20);
                    GetFront40PhotosThumbnail(20, 30);
                    GetFront40PhotosThumbnail(30, 40);
                    IsListViewEnable = true;
                    this.IsRefreshLoad = false;
                    IsHasData = Visibility.Collapsed;
                }
                }
                finally
                {
                    IsListViewEnable = true;
                    this.IsRefreshLoad = false;
                }
            })
            {
                Name = "ChangeAlbumThread"
            };
            t.Start();
        }

        /// <summary>
        /// 获取40条图片数据
        /// </summary>
        private void GetFront40PhotosThumbnail(int startIndex, int endIndex)
        {
            // Fetches thumbnails for indices startIndex to endIndex - 1 on its own thread; it
            // stops at the first index past the end of the list and passes over items that already
            // have ImgDataByte.
            Thread t = new Thread((ThreadStart)delegate
            {
                for (int i = startIndex; i < endIndex; i++)
                {
                    // The count is checked and the item read on the UI thread on every pass,
                    // because CloudPhotoList is cleared and refilled there.
                    iCloudPhotoItemModel item = null;
                    if (Application.Current == null)
                    {
                        break;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (i < CloudPhotoList.Count)
                        {
                            item = CloudPhotoList[i];
                        }
                    }));
                    if (item == null)
                    {
                        break;
                    }
                    if (item.ImgDataByte == null)
                    {
                        GetPhotoThumbnail(item);
                    }
                }
            })
            {
                Name = "GetFront40PhotoVideoThread"
            };
            t.Start();
        }

        private void CreatePhotoDefaultImage()
        {
        }

        /// <summary>
        /// 获取照片缩略图
        /// </summary>
        /// <param name="photoItem"></param>
        public void GetPhotoThumbnail(iCloudPhotoItemModel photoItem)
        {
            // An item that already has bytes is left alone; after that, a missing record, master
            // record, fields, JPEG thumbnail resource or URL each ends the call without change.
            if (photoItem.ImgDataByte != null)
            {
                return;
            }
            PhotoRecordModel photoRecord = photoItem.PhotoRecord;
            if (photoRecord == null)
            {
                return;
            }
            if (photoRecord.MasterRecordItem == null)
            {
                return;
            }
            PhotoFieldsModel masterRecordFields = photoRecord.MasterRecordItem.fields;
            if (masterRecordFields == null)
            {
                return;
            }
            if (masterRecordFields.resJPEGThumbRes == null || masterRecordFields.resJPEGThumbRes.value == null)
            {
                return;
            }
            string downloadUrl = masterRecordFields.resJPEGThumbRes.value.downloadURL;
            if (string.IsNullOrEmpty(downloadUrl))
            {
                return;
            }

            // The thumbnail is downloaded on the calling thread, which waits for it; only the
            // BitmapSource is built on the UI thread.
            byte[] responseData = this.CloudClient.GetRequestiCloudData(downloadUrl);
            if (responseData != null)
            {
                // ImgDataByte is set before the image is built; if the conversion fails it is
                // reset to null, so a later call downloads the thumbnail again.
                photoItem.ImgDataByte = _photoAccess.GetThumbnailDataFromStream(responseData, false);
                if (photoItem.ImgDataByte != null)
                {
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                photoItem.PhotoThumbSource = ImageHelper.ConvertBytesToBitmapSource(photoItem.ImgDataByte);
                            }
                            catch (Exception ex)
                            {
                                photoItem.ImgDataByte = null;
                                LogMessager.WriteInfo("create thumbnail photo fail" + ex.ToString());
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// 设置缩略图图片
        /// </summary>
        /// <param name="icloudPhotoItemVM"></param>
        private void SetPhotoThumbSource(iCloudPhotoItemModel icloudPhotoItemVM)
        {
            // Starts as true so that, when no matching shown item exists or an exception occurs,
            // the placeholder is used.
            bool isCreateImage = true;
            if (CloudPhotoList != null && CloudPhotoList.Count() > 0)
            {
                iCloudPhotoItemModel photoItem = null;
                // A shown item with the same RecordName is looked for, so reloading the album
                // being viewed reuses its loaded thumbnails and the thumbnail threads then pass
                // over those items.
                for (int i = 0; i < CloudPhotoList.Count; i++)
                {
                    if (i >= CloudPhotoList.Count)
                    {
                        break;
                    }
                    if (CloudPhotoList[i].RecordName == icloudPhotoItemVM.RecordName)
                    {
                        photoItem = CloudPhotoList[i];
                        break;
                    }
                }
                if (photoItem != null && photoItem.ImgDataByte != null)
                {
                    try
                    {
                        // The bytes are copied into a new array so the two items do not share one
                        // buffer; the bitmap is cloned on the UI thread, where GetPhotoThumbnail
                        // created it.
                        byte[] cloneBytes = photoItem.ImgDataByte;
                        IList<byte> cloneIList = new List<byte>(cloneBytes);
                        byte[] photoBytes = new byte[cloneBytes.Length];
                        cloneIList.CopyTo(photoBytes, 0);
                        icloudPhotoItemVM.ImgDataByte = photoBytes;
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                BitmapSource thum = photoItem.PhotoThumbSource.Clone() as BitmapSource;
                                icloudPhotoItemVM.PhotoThumbSource = thum;
                            }));
                        }
                        isCreateImage = false;
                    }
                    catch (Exception ex)
                    {
                        isCreateImage = true;
                        LogMessager.WriteInfo("Get photo image thum exception:" + ex.Message);
                    }
                }
            }

            if (isCreateImage)
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        icloudPhotoItemVM.PhotoThumbSource = _defaultPhotoImage;
                    }));
                }
            }
        }

        /// <summary>
        /// 导出一条或多条数据
        /// </summary>
        public override void ExportData(bool isAllExport)
        {
            // Progress counters and successCount are reset so CloudClient_CloudPhotoProgressEvent
            // and the final count event start from zero for this run.
            this.progressCache = 0;
            this.downloadNum = 0;
            base.successCount = 0;
            string exportPath = SingleTransfer.GetInstance().GetExportPath(icloudDataItem.ItemCategory.ToString());
            // Without an export folder the run ends with a (-1, -1) count event instead of a
            // result.
            if (string.IsNullOrEmpty(exportPath))
            {
                OnTransferCountEvent(-1, -1);
                return;
            }
            // A fresh list each run; GetSelectCount replaces it only when something is selected,
            // so with no selection it stays empty and every album filters down to nothing.
            SelectPhotos = new List<iCloudPhotoItemModel>();
            // Without isAllExport, GetSelectCount puts the items selected in the album shown into
            // SelectPhotos, and only those are counted and exported.
            this.totalCount = isAllExport ? 0 : GetSelectCount();
            // A snapshot of the album collection is iterated, so changes to VideoAlbumCollection
            // during the export do not disturb the two loops.
            List<AlbumPhotoViewModel> albumList = this.VideoAlbumCollection.ToList();
            if (albumList != null && albumList.Count > 0)
            {
                foreach (AlbumPhotoViewModel photoAlbum in albumList)
                {
                    // With isAllExport, totalCount is summed over all albums before any download,
                    // because the progress formula divides by it.
                    if (isAllExport)
                    {
                        this.totalCount += photoAlbum.AlbumCount;
                    }
                }
                foreach (AlbumPhotoViewModel photoAlbum in albumList)
                {
                    // IsSkip, set by StopThread, ends the album loop before the next album starts.
                    if (IsSkip)
                    {
                        break;
                    }
                    CheckSuspendThread();
                    OnTransferMessageEvent(string.Format(AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("iCloud_PhotoVideoAlbum_DownLoadPhotoes"), photoAlbum.AlbumName));

                    // For an album already opened, GetAlbumPhotos returns the cached items, which
                    // are the same objects placed in CloudPhotoList and copied into SelectPhotos.
                    List<iCloudPhotoItemModel> albumListPhotos = GetAlbumPhotos(photoAlbum);
                    // Without isAllExport, each album keeps only its items that are in SelectPhotos.
                    if (!isAllExport && albumListPhotos != null)
                    {
                        albumListPhotos = albumListPhotos.FindAll(p => SelectPhotos.Contains(p));
                    }
                    if (albumListPhotos != null && albumListPhotos.Count > 0)
                    {
                        // An album without a name is exported into a folder named by a fallback
                        // resource string.
                        string albumName = photoAlbum.AlbumName;
                        if (string.IsNullOrEmpty(albumName))
                        {
                            albumName = LanguageResManager.GetResourceValue("mediaView_id_4");
                        }
                        CommonExportMethod(albumListPhotos, exportPath, albumName);
                    }
                }
            }
            // The final count event reports successful downloads against the planned total, for
            // example 7 of 9.
            OnTransferCountEvent(successCount, totalCount);
        }

        /// <summary>
        /// 导出数据公共方法
        /// </summary>
        /// <param name="exportPhotos"></param>
        /// <param name="exportPath"></param>
        /// <param name="albumName"></param>
        private void CommonExportMethod(List<iCloudPhotoItemModel> exportPhotos, string exportPath, string albumName)
        {
            // Each item is written into a subfolder named after the corrected album name under
            // exportPath; both folders are created when missing.
            if (exportPhotos == null || exportPhotos.Count == 0)
            {
                return;
            }

            if (!Directory.Exists(exportPath))
            {
                Directory.CreateDirectory(exportPath);
            }

            albumName = Tools.CorrectFileName(albumName);
            exportPath = Path.Combine(exportPath, albumName);
            if (!Directory.Exists(exportPath))
            {
                Directory.CreateDirectory(exportPath);
            }
            SingleTransfer singleTransfer = SingleTransfer.GetInstance();
            LogMessager.WriteInfo(string.Format("Transfer iCloud {0} to pc start!", albumName));
            OnTransferMessageEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_Item_Title"), this.icloudDataItem.MenuItemName));
            if (exportPhotos != null && exportPhotos.Count() > 0)
            {
                foreach (iCloudPhotoItemModel exportItem in exportPhotos)
                {
                    if (IsSkip)
                    {
                        break;
                    }
                    CheckSuspendThread();
                    OnTransferFileInfoEvent(exportItem.FullName);
                    string exportName = "";
                    string exportExtension = "";
                    // The file name is FullName made file-safe, with its extension kept; a name
                    // without an extension gets ".mov", and an item without FullName is named by
                    // the text of its DateTimeSpan.
                    if (!string.IsNullOrEmpty(exportItem.FullName))
                    {
                        exportName = Tools.CorrectFileName(exportItem.FullName);
                        exportName = Path.GetFileNameWithoutExtension(exportName);
                        exportExtension = Path.GetExtension(exportItem.FullName);
                        if (string.IsNullOrEmpty(exportExtension))
                        {
                            exportExtension = ".mov";
                        }
                    }
                    else
                    {
                        exportName = exportItem.DateTimeSpan.ToString();
                        exportExtension = ".mov";
                    }
                    // CreatFilePath builds the target path from the album folder, the name and the
                    // extension.
                    string saveFileName = singleTransfer.CreatFilePath(exportPath, exportName, exportExtension);

                    // The progress handler is attached only for this download and removed after
                    // it; removing with a new delegate works because delegates with the same
                    // target and method compare equal.
                    CloudClient.CloudPhotoProgressEvent += new iCloudClient.CloudPhotoProgressHanlder(CloudClient_CloudPhotoProgressEvent);
                    if (CloudClient.DonwloadPhotoToLoaction(saveFileName, exportItem.OriginalDownloadURL, exportItem.FileSize))
                    {
                        if (File.Exists(saveFileName))
                        {
                            // On success the file's creation time is set to the item's creation
                            // date, when that date is known.
                            if (exportItem.CreateDateTime.HasValue)
                            {
                                FileInfo fileInfo = new FileInfo(saveFileName);
                                fileInfo.CreationTime = (DateTime)exportItem.CreateDateTime;
                            }
                        }
                        successCount += 1;
                    }
                    // progressCache and downloadNum advance after every item, failed or not, so
                    // the progress bar counts a failed item as finished.
                    progressCache += 100;
                    CloudClient.CloudPhotoProgressEvent -= new iCloudClient.CloudPhotoProgressHanlder(CloudClient_CloudPhotoProgressEvent);
                    downloadNum += 1;
                }
                // The cancel flag that StopThread sets on CloudClient is cleared when the item
                // loop ends, whether it finished or stopped on IsSkip, so it does not stay set for
                // later downloads.
                this.CloudClient.IsCancel = false;
            }
            LogMessager.WriteInfo(string.Format("Success transfer iCloud {0} '{1}' to pc!", successCount, albumName));
        }

        /// <summary>
        /// 获取数据的公共方法
        /// </summary>
        /// <param name="albumPhotoVM">相册实体</param>
        /// <returns></returns>
        public List<iCloudPhotoItemModel> GetAlbumPhotos(AlbumPhotoViewModel albumPhotoVM)
        {
            // Same lookup and build as ChangeAlbumGetPhotos, without touching CloudPhotoList. It
            // returns null for an empty RecordName or key, the cached list when one exists, and
            // otherwise a list built from ReadPhotosData that is cached as well.
            List<iCloudPhotoItemModel> albumPhotoItemList = new List<iCloudPhotoItemModel>();
            string recordName = albumPhotoVM.RecordName;
            if (string.IsNullOrEmpty(recordName))
            {
                return null;
            }
            string[] splitRecord = recordName.Split(':');
            if (splitRecord == null || splitRecord.Length == 0)
            {
                return albumPhotoItemList;
            }

            string key = splitRecord[1].ToUpper();
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            int albumCount = 0;
            List<PhotoRecordModel> photoRecords = null;
            if (cachesPhotoDict.ContainsKey(key))
            {
                albumPhotoItemList = cachesPhotoDict[key];
            }
            // A cached but empty list counts as missing, so ReadPhotosData is asked again.
            if (albumPhotoItemList == null || albumPhotoItemList.Count == 0)
            {
                photoRecords = CloudClient.ReadPhotosData(albumPhotoVM.AlbumCount, "CPLAssetAndMasterInSmartAlbumByAssetDate", key, 0, ref albumCount);
            }

            if (photoRecords != null && photoRecords.Count > 0)
            {
                //缓存数据
                foreach (PhotoRecordModel photoRecord in photoRecords)
                {
                    iCloudPhotoItemModel photoItem = new iCloudPhotoItemModel(photoRecord);
                    SetPhotoThumbSource(photoItem);
                    if (photoRecord.created != null && photoRecord.created.timestamp > 0)
                    {
                        // Here DateTimeSpan keeps the timestamp before it is divided by 1000,
                        // while the divided value is written back into the record and used for
                        // CreateDateTime.
                        photoItem.DateTimeSpan = photoRecord.created.timestamp;
                        photoRecord.created.timestamp = photoRecord.created.timestamp / 1000;
                        DateTime createTime = ToolsHelperView.GetDateTimeFromTimeStamp1970(photoRecord.created.timestamp);
                        photoItem.CreateDateTime = createTime;
                        photoItem.CreateDate = createTime.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    PhotoRecordModel masterRecordItem = photoRecord.MasterRecordItem;
                    PhotoFieldsModel photoFields = masterRecordItem != null ? masterRecordItem.fields : null;
                    if (photoFields != null)
                    {
                        photoItem.OrgWidth = photoFields.resOriginalWidth != null ? photoFields.resOriginalWidth.value : 0;
                        photoItem.OrgHeigth = photoFields.resOriginalHeight != null ? photoFields.resOriginalHeight.value : 0;

                        string filenameVal = photoFields.filenameEnc != null ? photoFields.filenameEnc.value : "";
                        if (!string.IsNullOrEmpty(filenameVal))
                        {
                            string filename = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(filenameVal));
                            photoItem.FullName = filename;
                            if (!string.IsNullOrEmpty(filename))
                            {
                                photoItem.FileName = Tools.CorrectFileName(filename);
                                photoItem.FileName = Path.GetFileNameWithoutExtension(filename);
                            }
                            else
                            {
                                photoItem.FileName = photoItem.DateTimeSpan.ToString();
                            }
                        }

                        if (photoFields.resOriginalRes != null && photoFields.resOriginalRes.value != null)
                        {
                            photoItem.OriginalDownloadURL = photoFields.resOriginalRes.value.downloadURL;
                            photoItem.FileSize = photoFields.resOriginalRes.value.size;
                        }
                        photoItem.IsVideo = true;

                        photoItem.TipsContent = photoItem.FullName + "\n" + LanguageResManager.GetResourceValue("List_Header_id_Size") + ": " + ToolsHelperView.GetFileSizeString(photoItem.FileSize, 2, true);
                    }

                    albumPhotoItemList.Add(photoItem);

                    //缓存 用在浏览时避免多次请求
                    if (cachesPhotoDict.ContainsKey(key))
                    {
                        cachesPhotoDict[key] = albumPhotoItemList;
                    }
                    else
                    {
                        cachesPhotoDict.Add(key, albumPhotoItemList);
                    }
                }
            }

            return albumPhotoItemList;
        }

        /// <summary>
        /// Overall export progress as a fraction from 0 to 1: finished units plus the current
        /// item's percentage, divided by totalCount × 100. With totalCount 4, two items done
        /// (progressCache 200) and the third at 50, it reports 250 / 400 = 0.625. Both branches
        /// agree, since progressCache is 0 whenever downloadNum is 0.
        /// </summary>
        private void CloudClient_CloudPhotoProgressEvent(double Percentage)
        {
            double val = 0;
            if (downloadNum > 0)
            {
                val = progressCache + Percentage;
            }
            else
            {
                val = Percentage;
            }
            var old = val / (this.totalCount * 100);
            OnTransferProgressEvent(old);
        }

        /// <summary>
        /// 获取选中的项数
        /// </summary>
        public override int GetSelectCount()
        {
            // Reads IsSelected from CloudPhotoList, the items of the album currently shown;
            // SelectPhotos is replaced only when at least one item is selected, and 0 is returned
            // otherwise.
            var selectItems = CloudPhotoList.Where(c => c.IsSelected);
            if (selectItems != null && selectItems.Count() > 0)
            {
                SelectPhotos = selectItems.ToList();
                return SelectPhotos.Count;
            }
            return 0;
        }

        /// <summary>
        /// Sums AlbumCount over VideoAlbumCollection, reports the sum through StatisticalDatas with
        /// 0 as the second value, and returns it; albums of 12, 3 and 5 give 20.
        /// </summary>
        public int StatisticalData()
        {
            int total = 0;
            foreach (var item in VideoAlbumCollection)
            {
                total += item.AlbumCount;
            }
            StatisticalDatas(total, 0);
            return total;
        }

        /// <summary>
        /// Sets IsSuspend on this view model and on the current Android importer, if there is one,
        /// and calls CheckSuspendThread on each.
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
        /// Clears IsSuspend and calls ResetThread here and on the Android importer, if one exists.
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
        /// Stops every layer: IsSkip ends this class's loops, CloudClient.IsCancel and
        /// CancelPhotoCloudOpertion act on the download in progress, and the importer gets IsSkip
        /// as well; IsSuspend is cleared and ResetThread called on both.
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

        /// <summary>
        /// Two passes over VideoAlbumCollection: the first builds each album's ChildItem and sums
        /// the counts, and the second downloads each album into a temporary folder and imports the
        /// files into the device. The totals are therefore known before any transfer, so the
        /// progress divisor stays fixed during the run.
        /// </summary>
        public override void ExportToAndroid(ARDeviceInfo androidDevice)
        {

            // TotalCount and SuccessCount are the inherited properties; transferTotalCount and the
            // fields after it drive the Android progress formula.
            TotalCount = 0;
            SuccessCount = 0;
            transferTotalCount = 0;
            currentTransferCount = 0;
            downloadDiskSpaceErrorCount = 0;

            //创建保存路径
            string savePath = Path.GetTempPath();
            // Downloads go to a "PhotoVideo" folder under the user's temp path; any existing
            // folder of that name is deleted first, with errors ignored, and then created again.
            savePath = Path.Combine(savePath, MenuItemCategory.PhotoVideo.ToString());
            if (Directory.Exists(savePath))
            {
                try { Directory.Delete(savePath, true); }
                catch { }
            }
            Directory.CreateDirectory(savePath);

            //先获取相册列表数据
            foreach (AlbumPhotoViewModel albumPhoto in VideoAlbumCollection)
            {
                if (IsSkip)
                {
                    this.resultData.AddSkipToCollection(string.Format(LanguageResManager.GetResourceValue("TransferFailedResult_Album"), albumPhoto.AlbumName)
                            , LanguageResManager.GetResourceValue("TransferFailedResult_Canceled"));
                    break;
                }
                string albumName = albumPhoto.AlbumName;
                // Album names longer than 18 characters are cut to 17 plus "...", so a
                // 25-character name is shown as 20 characters.
                if (albumName.Length > 18)
                {
                    albumName = albumPhoto.AlbumName.Substring(0, 17) + "...";
                }
                albumName = string.Format(LanguageResManager.GetResourceValue("Transfer_ToAndroid_GetAlbumData"), albumName);
                OnTransferFileInfoEvent(albumName);
                CheckSuspendThread();
                // GetAlbumChild fills ChildItem for the second pass; the album's AlbumCount, not
                // the number of records fetched, is what goes into the totals.
                GetAlbumChild(albumPhoto);
                transferTotalCount += albumPhoto.AlbumCount;
                TotalCount += albumPhoto.AlbumCount;
            }
            // The second pass runs only if no stop came during the first.
            if (!IsSkip)
            {
                //获取相册子项
                foreach (AlbumPhotoViewModel albumPhoto in VideoAlbumCollection)
                {
                    if (IsSkip)
                    {
                        this.resultData.AddSkipToCollection(string.Format(LanguageResManager.GetResourceValue("TransferFailedResult_Album"), albumPhoto.AlbumName)
                            , LanguageResManager.GetResourceValue("TransferFailedResult_Canceled"));
                        break;
                    }
                    CheckSuspendThread();
                    // GetPhotoData returns the local paths of this album's downloaded files; an
                    // album with none is not imported.
                    List<string> albumDatas = GetPhotoData(albumPhoto, savePath);
                    if (albumDatas != null && albumDatas.Count > 0 && !IsSkip)
                    {
                        List<ImportAndroidTempData> importDataList = new List<ImportAndroidTempData>();
                        ImportAndroidTempData importTempData = new ImportAndroidTempData();
                        importTempData.IsiCloudData = true;
                        // The files are handed to the importer under the Movies category and
                        // flagged as iCloud data.
                        importTempData.ItemCategory = MenuItemCategory.Movies;
                        importTempData.ImportDatas = albumDatas;
                        importDataList.Add(importTempData);

                        //导入数据到相册
                        androidImportViewModel = new AndroidImportViewModel(importDataList, androidDevice);
                        // The handlers are attached only around StartProgress; SuccessCount is
                        // read once it returns and added to this run's total.
                        androidImportViewModel.ImportDownLoadCompletedEvent += new AndroidImportViewModel.ImportDownLoadCompletedHandler(AndroidImportViewModel_ImportDownLoadCompletedEvent);
                        androidImportViewModel.ImportDownLoadProgressValueEvent += new AndroidImportViewModel.ImportDownLoadProgressValueHandler(AndroidImportViewModel_ImportDownLoadProgressValueEvent);
                        androidImportViewModel.ImportDownLoadErrorEvent += new AndroidImportViewModel.ImportDownLoadErrorHandler(AndroidImportViewModel_ImportDownLoadErrorEvent);
                        androidImportViewModel.ImportDownLoadMessageEvent += new AndroidImportViewModel.ImportDownLoadMessageHandler(AndroidImportViewModel_ImportDownLoadMessageEvent);
                        androidImportViewModel.StartProgress();
                        androidImportViewModel.ImportDownLoadCompletedEvent -= new AndroidImportViewModel.ImportDownLoadCompletedHandler(AndroidImportViewModel_ImportDownLoadCompletedEvent);
                        androidImportViewModel.ImportDownLoadProgressValueEvent -= new AndroidImportViewModel.ImportDownLoadProgressValueHandler(AndroidImportViewModel_ImportDownLoadProgressValueEvent);
                        androidImportViewModel.ImportDownLoadErrorEvent -= new AndroidImportViewModel.ImportDownLoadErrorHandler(AndroidImportViewModel_ImportDownLoadErrorEvent);
                        androidImportViewModel.ImportDownLoadMessageEvent -= new AndroidImportViewModel.ImportDownLoadMessageHandler(AndroidImportViewModel_ImportDownLoadMessageEvent);
                        SuccessCount += androidImportViewModel.SuccessCount;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches an album's records again and stores the items built by CommonPhotoVoluation in
        /// ChildItem. It first calls ChangeAlbumGetPhotos, which starts a background reload of the
        /// shown list unless one is already running. A RecordName with no ':' gives a single
        /// segment and ends the call before any fetch.
        /// </summary>
        private void GetAlbumChild(AlbumPhotoViewModel albumPhoto)
        {
            ChangeAlbumGetPhotos(albumPhoto);
            string[] splitRecord = albumPhoto.RecordName.Split(':');
            if (splitRecord == null || splitRecord.Length <= 1)
            {
                return;
            }
            // QueryType takes the same upper-cased key the cache uses, and it is the key passed to
            // ReadPhotosData.
            albumPhoto.QueryType = splitRecord[1].ToUpper();

            int albumCount = 0;
            List<PhotoRecordModel> photoRecords = CloudClient.ReadPhotosData(albumPhoto.AlbumCount, "CPLAssetAndMasterInSmartAlbumByAssetDate", albumPhoto.QueryType, 0, ref albumCount);
            foreach (PhotoRecordModel photoRecord in photoRecords)
            {
                iCloudPhotoItemModel photoItem = new iCloudPhotoItemModel(photoRecord);
                if (photoRecord.created != null && photoRecord.created.timestamp > 0)
                {
                    // This loop divides the timestamp without writing it back, so
                    // CommonPhotoVoluation still finds the original value in the record.
                    photoItem.DateTimeSpan = photoRecord.created.timestamp / 1000;
                    DateTime createTime = ToolsHelperView.GetDateTimeFromTimeStamp1970(photoRecord.created.timestamp / 1000);
                    photoItem.CreateDateTime = createTime;
                    photoItem.CreateDate = createTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                PhotoRecordModel masterRecordItem = photoRecord.MasterRecordItem;
                PhotoFieldsModel photoFields = masterRecordItem != null ? masterRecordItem.fields : null;
                if (photoFields != null)
                {
                    photoItem.OrgWidth = photoFields.resOriginalWidth != null ? photoFields.resOriginalWidth.value : 0;
                    photoItem.OrgHeigth = photoFields.resOriginalHeight != null ? photoFields.resOriginalHeight.value : 0;

                    string filenameVal = photoFields.filenameEnc != null ? photoFields.filenameEnc.value : "";
                    if (!string.IsNullOrEmpty(filenameVal))
                    {
                        string filename = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(filenameVal));
                        photoItem.FullName = filename;
                        if (!string.IsNullOrEmpty(filename))
                        {
                            photoItem.FileName = Tools.CorrectFileName(filename);
                            photoItem.FileName = Path.GetFileNameWithoutExtension(filename);
                        }
                        else
                        {
                            photoItem.FileName = photoItem.DateTimeSpan.ToString();
                        }
                    }

                    if (photoFields.resOriginalRes != null && photoFields.resOriginalRes.value != null)
                    {
                        photoItem.OriginalDownloadURL = photoFields.resOriginalRes.value.downloadURL;
                        photoItem.FileSize = photoFields.resOriginalRes.value.size;
                    }
                    photoItem.IsVideo = true;

                    photoItem.TipsContent = photoItem.FullName + "\n" + LanguageResManager.GetResourceValue("List_Header_id_Size") + ": " + ToolsHelperView.GetFileSizeString(photoItem.FileSize, 2, true);
                }
            }
            // ChildItem is null when ReadPhotosData returned an empty list, which GetPhotoData
            // treats as an album with nothing to download.
            albumPhoto.ChildItem = CommonPhotoVoluation(albumPhoto, photoRecords);
        }

        /// <summary>
        /// Forwards the importer's status text to the transfer file-info line.
        /// </summary>
        private void AndroidImportViewModel_ImportDownLoadMessageEvent(string message)
        {
            OnTransferFileInfoEvent(message);
        }

        private void AndroidImportViewModel_ImportDownLoadErrorEvent()
        {

        }

        /// <summary>
        /// Turns the importer's per-item percentage into an overall percent: (finished items +
        /// percentage / 100) / transferTotalCount × 100. With 10 items, 3 done and the fourth at
        /// 50, it reports (3 + 0.5) / 10 × 100 = 35.
        /// </summary>
        private void AndroidImportViewModel_ImportDownLoadProgressValueEvent(double progressValue, bool isTransferToDevice)
        {
            progressValue = (currentTransferCount + progressValue / 100) / transferTotalCount * 100;
            OnTransferProgressEvent(progressValue);
        }

        /// <summary>
        /// Each completed item moves the base of the progress formula up by one.
        /// </summary>
        private void AndroidImportViewModel_ImportDownLoadCompletedEvent()
        {
            currentTransferCount += 1;
        }


        /// <summary>
        /// 获取照片数据
        /// </summary>
        /// <param name="albumPhoto">相册</param>
        /// <param name="savePath">下载保存路径</param>
        private List<string> GetPhotoData(AlbumPhotoViewModel albumPhoto, string savePath)
        {
            // Downloads each ChildItem of the album into savePath one at a time and returns the
            // paths of the files that arrived; items that fail or are skipped are left out.
            List<string> albumDatas = new List<string>();
            List<iCloudPhotoItemModel> iCloudItems = albumPhoto.ChildItem;
            if (iCloudItems != null && iCloudItems.Count > 0)
            {
                //下载
                foreach (iCloudPhotoItemModel photoItem in iCloudItems)
                {
                    // Items over 200 × 1024 × 1024 = 209,715,200 bytes need a confirmation first;
                    // a true answer from the window records the item as canceled and moves on to
                    // the next one.
                    if (photoItem.FileSize > 200 * 1024 * 1024)
                    {
                        if (ToolsHelperView.OpenConfirmWindow(string.Format(LanguageResManager.GetResourceValue("Transfer_ToAndroid_BigFileTip"), ToolsHelperView.GetFileSizeString(photoItem.FileSize, 2, false)), ButtonType.YesNO, false, "", ImageType.Alert))
                        {
                            this.resultData.AddSkipToCollection(photoItem.FullName, LanguageResManager.GetResourceValue("TransferFailedResult_Canceled"));
                            continue;
                        }
                    }
                    if (IsSkip)
                    {
                        this.resultData.AddSkipToCollection(photoItem.FullName, LanguageResManager.GetResourceValue("TransferFailedResult_Canceled"));
                        break;
                    }
                    CheckSuspendThread();
                    // After the third failure reported with message "112", this check stops the
                    // loop and records the current item as canceled; failures on items 2, 5 and 6
                    // stop the loop at item 7.
                    if (downloadDiskSpaceErrorCount > 2)
                    {
                        this.resultData.AddSkipToCollection(photoItem.FullName, LanguageResManager.GetResourceValue("TransferFailedResult_Canceled"));
                        break;
                    }
                    string exportName = "";
                    string exportExtension = "";
                    // Naming follows CommonExportMethod, but with ".mp4" as the fallback
                    // extension.
                    if (!string.IsNullOrEmpty(photoItem.FullName))
                    {
                        exportName = Tools.CorrectFileName(photoItem.FullName);
                        exportName = Path.GetFileNameWithoutExtension(exportName);
                        exportExtension = Path.GetExtension(photoItem.FullName);
                        if (string.IsNullOrEmpty(exportExtension))
                        {
                            exportExtension = ".mp4";
                        }
                    }
                    else
                    {
                        exportName = photoItem.DateTimeSpan.ToString();
                        exportExtension = ".mp4";
                    }
                    // currentOperationName only feeds the progress text, so it is cut to 17
                    // characters plus "..."; the file keeps the full name.
                    currentOperationName = exportName;
                    if (exportName.Length > 17)
                    {
                        currentOperationName = exportName.Substring(0, 17) + "...";
                    }
                    string saveFileName = SingleTransfer.GetInstance().CreatFilePath(savePath, exportName, exportExtension);
                    // The progress and error handlers are attached only for this download; the
                    // error handler stores the message that the failure branch checks.
                    CloudClient.CloudPhotoProgressEvent += new iCloudClient.CloudPhotoProgressHanlder(iCloudPhotoDwonloadProgressEvent);
                    CloudClient.DownloadErrorEvent += new iCloudClient.DownloadErrorHandler(iCloudPhotoDwonloadErrorEvent);
                    var singleDownloadSuccess = CloudClient.DonwloadPhotoToLoaction(saveFileName, photoItem.OriginalDownloadURL, photoItem.FileSize);
                    CloudClient.CloudPhotoProgressEvent -= new iCloudClient.CloudPhotoProgressHanlder(iCloudPhotoDwonloadProgressEvent);
                    CloudClient.DownloadErrorEvent -= new iCloudClient.DownloadErrorHandler(iCloudPhotoDwonloadErrorEvent);

                    if (singleDownloadSuccess)
                    {
                        string ext = exportExtension;
                        // A downloaded ".heic" file, compared case-insensitively, is passed to
                        // HEIFHelper.Heic2Jpg; the path added to albumDatas is still saveFileName.
                        if (ext.ToLower().Equals(".heic"))
                        {
                            HEIFHelper.Heic2Jpg(ext, saveFileName, exportName, savePath);
                        }
                        if (File.Exists(saveFileName))
                        {
                            if (photoItem.CreateDateTime.HasValue)
                            {
                                FileInfo fileInfo = new FileInfo(saveFileName);
                                fileInfo.CreationTime = (DateTime)photoItem.CreateDateTime;
                            }
                        }
                        albumDatas.Add(saveFileName);
                    }
                    else
                    {
                        // Only the "112" message is counted; the stored message is cleared after
                        // every failure so it cannot carry over to the next item.
                        if (currentDownloadErrorMessage == "112")
                        {
                            downloadDiskSpaceErrorCount++;
                        }
                        currentDownloadErrorMessage = "";
                        continue;
                    }
                }
            }
            return albumDatas;
        }

        private string currentDownloadErrorMessage = "";
        /// <summary>
        /// Keeps the last error message CloudClient reported during a GetPhotoData download.
        /// </summary>
        private void iCloudPhotoDwonloadErrorEvent(string message)
        {
            currentDownloadErrorMessage = message;
        }

        /// <summary>
        /// Shows the current file and its percentage with two digits before and after the point, so
        /// 5.5 becomes "05.50".
        /// </summary>
        private void iCloudPhotoDwonloadProgressEvent(double Percentage)
        {
            OnTransferFileInfoEvent(string.Format(LanguageResManager.GetResourceValue("Transfer_ToAndroid_DownloadItem"), currentOperationName, Percentage.ToString("00.00")));
        }

        /// <summary>
        /// 获取共有的数据方法
        /// </summary>
        /// <param name="albumPhotoVM"></param>
        /// <param name="photoRecords"></param>
        private List<iCloudPhotoItemModel> CommonPhotoVoluation(AlbumPhotoViewModel albumPhotoVM, List<PhotoRecordModel> photoRecords)
        {
            // Builds items from records as GetAlbumPhotos does, but without caching, and returns
            // null for a null or empty list. Unlike the other builders, it sets neither IsVideo
            // nor TipsContent.
            List<iCloudPhotoItemModel> albumPhotoItemList = new List<iCloudPhotoItemModel>();
            if (photoRecords == null || photoRecords.Count == 0)
            {
                return null;
            }
            foreach (PhotoRecordModel photoRecord in photoRecords)
            {
                iCloudPhotoItemModel photoItem = new iCloudPhotoItemModel(photoRecord);
                if (photoItem != null)
                {
                    // A failure while copying the thumbnail or converting the date is logged, and
                    // the item is still completed and added.
                    try
                    {
                        SetPhotoThumbSource(photoItem);
                        if (photoRecord.created != null && photoRecord.created.timestamp > 0)
                        {
                            // DateTimeSpan keeps the value before division, while the record
                            // receives the divided value.
                            photoItem.DateTimeSpan = photoRecord.created.timestamp;
                            photoRecord.created.timestamp = photoRecord.created.timestamp / 1000;
                            DateTime createTime = ToolsHelperView.GetDateTimeFromTimeStamp1970(photoRecord.created.timestamp);
                            photoItem.CreateDateTime = createTime;
                            photoItem.CreateDate = createTime.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                    }
                    PhotoRecordModel masterRecordItem = photoRecord.MasterRecordItem;
                    PhotoFieldsModel photoFields = masterRecordItem != null ? masterRecordItem.fields : null;
                    if (photoFields != null)
                    {
                        photoItem.OrgWidth = photoFields.resOriginalWidth != null ? photoFields.resOriginalWidth.value : 0;
                        photoItem.OrgHeigth = photoFields.resOriginalHeight != null ? photoFields.resOriginalHeight.value : 0;

                        string filenameVal = photoFields.filenameEnc != null ? photoFields.filenameEnc.value : "";
                        if (!string.IsNullOrEmpty(filenameVal))
                        {
                            string filename = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(filenameVal));
                            photoItem.FullName = filename;
                            if (!string.IsNullOrEmpty(filename))
                            {
                                photoItem.FileName = Tools.CorrectFileName(filename);
                                photoItem.FileName = Path.GetFileNameWithoutExtension(filename);
                            }
                            else
                            {
                                photoItem.FileName = photoItem.DateTimeSpan.ToString();
                            }
                        }

                        if (photoFields.resOriginalRes != null && photoFields.resOriginalRes.value != null)
                        {
                            photoItem.OriginalDownloadURL = photoFields.resOriginalRes.value.downloadURL;
                            photoItem.FileSize = photoFields.resOriginalRes.value.size;
                        }
                    }
                    albumPhotoItemList.Add(photoItem);
                }
            }
            return albumPhotoItemList;
        }
    }
}
