/*
 * Loads iCloud notes into a WPF list and tracks which ones the user has checked. LoadiCloudData
 * clears the list and asks CloudClient for the notes index. A high or low version flag comes back
 * by reference and decides which of two loaders parses the JSON, fetches the detail records and
 * rebuilds DataItems on the UI dispatcher. The high-version path skips trashed records,
 * decompresses each note body and reads attachment data, which DownloadAttmentData later turns
 * into preview thumbnails on its own thread. IsShowControl and IsHasData switch between the
 * content view and the empty view, and StatisticalData reports the final item count to the base
 * class.
 */
using AndroidTransfer.iCloud;
using AndroidTransfer.iCloud.Model;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using CommonModelLibrary.Model;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace ralviTo.ViewModel.iCloudViewModel
{
    /// <summary>
    /// The parsed responses from the last load stay in public fields after it finishes. Each call
    /// to LoadiCloudData sets noteResponse and lowNoteResponse back to null first.
    /// </summary>
    public class iCloudNoteViewModel : CloudBaseViewModel
    {
        /// <summary>
        /// 高版本备忘录数据模型
        /// </summary>
        public iCloudNoteResponse noteResponse;

        /// <summary>
        /// 低版本备忘录数据模型
        /// </summary>
        public iCloudLowNoteResponse lowNoteResponse;

        /// <summary>
        /// 备忘录详情
        /// </summary>
        public iCloudNoteDetails noteDetails;

        /// <summary>
        /// 当前点击显示数据对象
        /// </summary>
        public NoteItemViewModel currentNoteModle;

        /// <summary>
        /// 是否是高版本备忘录
        /// </summary>
        public bool _isHighNote = false;

        /// <summary>
        /// 当前时间
        /// </summary>
        private string _currentDate = "";

        /// <summary>
        /// Bound to the UI. The setter raises a change notification on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        public string CurrentDate
        {
            get { return _currentDate; }
            set { _currentDate = value; OnPropertyChanged("CurrentDate"); }
        }

        /// <summary>
        /// 当前内容
        /// </summary>
        private string _currentContent = "";

        public string CurrentContent
        {
            get { return _currentContent; }
            set { _currentContent = value; OnPropertyChanged("CurrentContent"); }
        }

        /// <summary>
        /// 是否展示内容页面
        /// </summary>
        private Visibility _isShowControl = Visibility.Collapsed;

        /// <summary>
        /// Starts Collapsed and is normally set opposite to IsHasData: the content view is Visible
        /// when the empty view is Collapsed, and the other way round.
        /// </summary>
        public Visibility IsShowControl
        {
            get { return _isShowControl; }
            set { _isShowControl = value; OnPropertyChanged("IsShowControl"); }
        }

        /// <summary>
        /// 展示列表集合
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<NoteItemViewModel> _dataItems = new System.Collections.ObjectModel.ObservableCollection<NoteItemViewModel>();

        /// <summary>
        /// The loaders change this collection only inside Dispatcher.Invoke, because an
        /// ObservableCollection bound to a WPF view has to be changed on the UI thread.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<NoteItemViewModel> DataItems
        {
            get { return _dataItems; }
            set { _dataItems = value; OnPropertyChanged("DataItems"); }
        }

        /// <summary>
        /// Passes the client to the base class and keeps the menu entry in icloudDataItem.
        /// </summary>
        public iCloudNoteViewModel(iCloudClient icloudClient, MenuItemModel icloudCategory) : base(icloudClient)
        {
            icloudDataItem = icloudCategory;
        }

        /// <summary>
        /// The network reads run on the calling thread, and only the list changes are sent through
        /// the dispatcher, so this can be called from a worker thread.
        /// </summary>
        public override void LoadiCloudData()
        {
            // Drops the results of any earlier load, so a failed read leaves no old response
            // behind.
            noteResponse = null;
            lowNoteResponse = null;
            // Application.Current is null when no WPF application is running, and the clear is
            // then skipped.
            if (System.Windows.Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (DataItems != null && DataItems.Count > 0)
                    {
                        DataItems.Clear();
                    }
                }));
            }
            // Hides the empty view while loading. The failure branch below shows it again.
            IsHasData = Visibility.Collapsed;

            int errorCode = 0;
            // The call fills in both errorCode and _isHighNote. The flag decides which JSON shape
            // the body is parsed as.
            string noteJson = CloudClient.ReadiCloudNoteData(ref errorCode, ref _isHighNote);

            // An empty body counts as a failure even when errorCode stays 0.
            if (!string.IsNullOrEmpty(noteJson) && errorCode == 0)
            {
                if (_isHighNote)
                {
                    LoadHighNoteDatas(noteJson);
                }
                else
                {
                    LoadLowNoteDatas(noteJson);
                }           
            }
            else
            {
                IsShowControl = Visibility.Collapsed;
                IsHasData = Visibility.Visible;
                LogMessager.WriteInfo("Read icloud note failed, error code:" + errorCode);
            }

            // Runs after both success and failure. After a failed read it reports 0, because the
            // list was cleared above.
            StatisticalData();
        }

        /// <summary>
        /// 高版本备忘录数据
        /// </summary>
        /// <param name="noteJson"></param>
        private void LoadHighNoteDatas(string noteJson)
        {
            // A parse failure is only logged. noteResponse stays null and the method falls through
            // without changing either view flag.
            try
            {
                noteResponse = iCloudClient.Deserialize<iCloudNoteResponse>(noteJson);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Deserialize note json exception:" + ex.Message);
            }

            if (noteResponse != null && noteResponse.ZonesDataModel != null)
            {
                // Only the first zone is read, so records in any later zone are ignored.
                ZonesData item = noteResponse.ZonesDataModel.FirstOrDefault();
                if (item != null && item.NoteRecordList != null)
                {
                    // Keeps only records of the three note types; every other record type is
                    // dropped here.
                    List<NoteRecords> filterImgNote = item.NoteRecordList.FindAll(n => n.RecordType == "Note" || n.RecordType == "PasswordProtectedNote" || n.RecordType == "Note_UserSpecific");

                    if (filterImgNote != null && filterImgNote.Count > 0)
                    {
                        List<string> recordNameList = new List<string>();
                        foreach (NoteRecords record in filterImgNote)
                        {
                            // A record counts as trashed if its parent record name contains
                            // TrashFolder. Only when there is no parent is the first entry of the
                            // folders field checked the same way.
                            if (record.ParentData != null)
                            {
                                if (record.ParentData.RecordName.Contains("TrashFolder"))
                                {
                                    continue;
                                }
                            }
                            else if (record.FiledsData?.foldersDataModel?.ValueData?.Count > 0)
                            {
                                var trashData = record.FiledsData.foldersDataModel.ValueData[0];
                                if (trashData != null && trashData.RecordName.Contains("TrashFolder"))
                                    continue;
                            }

                            string strV = record.RecordName;
                            if (record.RecordType == "Note_UserSpecific")
                            {
                                // For per-user records, the part after the last "::" is used as
                                // the name, so "A::B" gives "B". A name without "::" stays whole.
                                strV = record.RecordName.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries)?.Last();
                            }

                            // Empty names are skipped, so the detail request only gets non-empty
                            // names.
                            if (!string.IsNullOrEmpty(strV))
                            {
                                recordNameList.Add(strV);
                            }
                        }

                        int errorCode = 0;

                        // If every record was filtered out, no detail request is made and
                        // noteDetails is cleared. That leads to the empty view below.
                        if (recordNameList != null && recordNameList.Count > 0)
                        {
                            noteDetails = CloudClient.ReadNoteDetailData(recordNameList, ref errorCode);
                        }
                        else
                        {
                            noteDetails = null;
                        }

                        if (noteDetails != null && errorCode == 0)
                        {
                            if (noteDetails.NoteRecordList != null)
                            {
                                // The flags are set from the detail count before any record is
                                // converted. They are reversed further down if no record produces
                                // an item.
                                if (noteDetails.NoteRecordList.Count == 0)
                                {
                                    IsShowControl = Visibility.Collapsed;
                                    IsHasData = Visibility.Visible;
                                }
                                else
                                {
                                    IsShowControl = Visibility.Visible;
                                    IsHasData = Visibility.Collapsed;
                                }

                                // With no WPF application running, the method returns here and
                                // DataItems stays unfilled.
                                if (System.Windows.Application.Current == null)
                                    return;

                                // The whole rebuild runs synchronously on the UI thread. The
                                // nested Invoke calls below are already on that thread, so their
                                // actions run at once.
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (DataItems != null && DataItems.Count > 0)
                                    {
                                        DataItems.Clear();
                                    }

                                    foreach (NoteRecords model in noteDetails.NoteRecordList)
                                    {
                                        // Records without fields are skipped, so DataItems can end
                                        // up shorter than NoteRecordList.
                                        if (model.FiledsData != null)
                                        {

                                            NoteItemViewModel noteItemVM = new NoteItemViewModel(model);
                                            // The title is Base64 text that decodes to UTF-8
                                            // bytes.
                                            byte[] titleB = Convert.FromBase64String(model.FiledsData.TitleEncrypted.Value);
                                            noteItemVM.NoteTitle = Encoding.UTF8.GetString(titleB);

                                            if (model.FiledsData.TextDataEncrypted != null)
                                            {
                                                byte[] data = Convert.FromBase64String(model.FiledsData.TextDataEncrypted.Value);

                                                byte[] noteData = null;
                                                try
                                                {
                                                    // A body that starts with the gzip signature 0x1f
                                                    // 0x8b goes to ZipHelper, and any other body is
                                                    // treated as zlib. A body shorter than two bytes
                                                    // throws here and is caught below.
                                                    if (data[0] == 0x1f && data[1] == 0x8b)
                                                    {
                                                        noteData = ZipHelper.Decompress(data);
                                                    }
                                                    else
                                                    {
                                                        noteData = ZlibTools.deCompressBytes(data);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // When decompression fails, the body falls back to
                                                    // the title further down.
                                                    noteData = null;
                                                    LogMessager.WriteInfo("zlib note content exception:" + ex.Message);
                                                }

                                                if (noteData != null)
                                                {
                                                    // NoteDataManager parses the decompressed bytes into
                                                    // display text. The same bytes go to
                                                    // ReadNoteAttmentData only when the record has an
                                                    // attachment view status field.
                                                    noteItemVM.NoteContent = NoteDataManager.AnalysisNoteData(noteData, false);

                                                    if (model.FiledsData.AttachmentViewTypeStatus != null)
                                                    {
                                                        noteItemVM.NoteAttachment = CloudClient.ReadNoteAttmentData(noteData);
                                                    }
                                                }
                                                else
                                                {
                                                    noteItemVM.NoteContent = noteItemVM.NoteTitle;
                                                }
                                            }
                                            else
                                            {
                                                noteItemVM.NoteContent = noteItemVM.NoteTitle;
                                            }

                                            if (model.FiledsData.ModificationDateInfo != null)
                                            {
                                                // Tools.ConvertMiniLowToTime turns the modification
                                                // value into a DateTime, which is shown as a short
                                                // date in the current culture's format.
                                                noteItemVM.ModifyDate = Tools.ConvertMiniLowToTime(model.FiledsData.ModificationDateInfo.Value).ToShortDateString();
                                            }

                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                DataItems.Add(noteItemVM);
                                            }));
                                        }
                                    }

                                    // Marks the first item selected after the rebuild. If no item
                                    // was added, the flags set above are reversed to show the
                                    // empty view.
                                    if (DataItems != null && DataItems.Count > 0)
                                    {
                                        DataItems[0].IsSelected = true;
                                    }
                                    else
                                    {
                                        IsShowControl = Visibility.Collapsed;
                                        IsHasData = Visibility.Visible;
                                        LogMessager.WriteInfo("Get high notes data is null.");
                                    }
                                }));
                            }
                            else
                            {
                                // A detail response without a record list shows the empty view and
                                // leaves IsShowControl as it was.
                                IsHasData = Visibility.Visible;
                            }
                        }
                        else
                        {
                            // Reached when the detail read failed, returned nothing, or no note
                            // names were collected.
                            IsHasData = Visibility.Visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 低版本备忘录数据
        /// </summary>
        /// <param name="noteJson"></param>
        private void LoadLowNoteDatas(string noteJson)
        {
            // The whole low-version path is inside one try, so any exception from parsing, the
            // detail request or the rebuild is only logged.
            try
            {
                // If deserialization returns null, the next line throws, and that is caught below
                // as well.
                lowNoteResponse = iCloudClient.Deserialize<iCloudLowNoteResponse>(noteJson);
                if (lowNoteResponse.NotesList != null)
                {
                    int errorCode = 0;

                    List<string> uuidList = new List<string>();
                    if (lowNoteResponse.NotesList != null)
                    {
                        foreach (NotesData noteData in lowNoteResponse.NotesList)
                        {
                            // Every note id is sent to the detail request together with the index
                            // response's sync token. Duplicate ids are passed on unchanged.
                            uuidList.Add(noteData.NoteId);
                        }
                    }

                    // errorCode is filled in by this call, but only the returned list is checked.
                    iCloudLowNoteResponse src = CloudClient.ReadLowNoteDetail(lowNoteResponse.SyncToken, uuidList, ref errorCode);
                    if (src != null && src.NotesList != null)
                    {
                        // The index list is replaced by the detailed list. If the request fails,
                        // the list is emptied, so this path shows only notes that came back from
                        // the detail request.
                        lowNoteResponse.NotesList.Clear();
                        lowNoteResponse.NotesList = src.NotesList;
                    }
                    else
                    {
                        if (lowNoteResponse.NotesList != null)
                        {
                            lowNoteResponse.NotesList.Clear();
                        }
                    }

                    // If the detail request gave no notes, the list is empty here and the empty
                    // view is shown.
                    if (lowNoteResponse.NotesList.Count == 0)
                    {
                        IsShowControl = Visibility.Collapsed;
                        IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        IsShowControl = Visibility.Visible;
                        IsHasData = Visibility.Collapsed;
                    }


                    if (System.Windows.Application.Current == null)
                        return;

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (DataItems != null && DataItems.Count > 0)
                        {
                            DataItems.Clear();
                        }

                        // Each NotesData becomes one item as it is, with none of the decoding done
                        // on the high-version path.
                        foreach (NotesData model in lowNoteResponse.NotesList)
                        {
                            NoteItemViewModel item = new NoteItemViewModel(model);
                           
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                DataItems.Add(item);
                            }));
                        }

                        // Selects the first item. If nothing was added, it falls back to the empty
                        // view and logs the case.
                        if (DataItems != null && DataItems.Count > 0)
                        {
                            DataItems[0].IsSelected = true;
                        }
                        else
                        {
                            IsShowControl = Visibility.Collapsed;
                            IsHasData = Visibility.Visible;
                            LogMessager.WriteInfo("Get low notes data is null.");
                        }
                    }));
                }
                else
                {
                    // A response without a notes list shows the empty view and leaves
                    // IsShowControl as it was.
                    IsHasData = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Deserialize note json exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns at once. A new thread named DownloadAttThread goes through the attachment
        /// records in order and adds one model per downloaded preview to noteItemVM.AttachmentList.
        /// NoteAttachment is read on that thread, so it has to be set already; the high-version
        /// loader sets it only for records with an attachment status field.
        /// </summary>
        public void DownloadAttmentData(NoteItemViewModel noteItemVM)
        {
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                List<AndroidTransfer.iCloud.Model.HighNoteAttachment.AttachmentRecord> attachList = noteItemVM.NoteAttachment.AttachmentRecordData;

                if (attachList != null && attachList.Count > 0)
                {
                    foreach (var item in attachList)
                    {
                        if (item.AttachmentFieldData != null)
                        {
                            if (item.AttachmentFieldData.PreviewImageData != null)
                            {
                                var attData = item.AttachmentFieldData.PreviewImageData.PreImgValueData;
                                if (attData != null && attData.Count > 0)
                                {
                                    // Only the first preview entry of each attachment is
                                    // downloaded.
                                    var file = attData[0];
                                    if (null != file)
                                    {
                                        byte[] b = CloudClient.GetRequestiCloudData(file.DownloadURL);                                     
                                        iCloudNoteAttachmentModel model = new iCloudNoteAttachmentModel();
                                        model.FileSize = file.Size;
                                        model.ImgSourceByte = b;
                                        // The downloaded bytes are already in ImgSourceByte, so
                                        // ReadAttFileImg skips its file-based fallback and only
                                        // builds the bitmap.
                                        ReadAttFileImg(model);
                                        noteItemVM.AttachmentList.Add(model);
                                    }
                                }
                            }
                        }
                    }
                }
            }))
            { Name = "DownloadAttThread" };

            thread.Start();
        }

        /// <summary>
        /// 加载缩略图
        /// </summary>
        /// <param name="attachItem"></param>
        private void ReadAttFileImg(iCloudNoteAttachmentModel attachItem)
        {
            // A model whose thumbnail was already built is left alone, so repeat calls do nothing.
            if (attachItem.IsLoadedThumbnail)
                return;

            // Only when no bytes were supplied is a thumbnail read from BackUpFilePath. If that
            // fails, the bytes stay null and no thumbnail is made.
            if (attachItem.ImgSourceByte == null)
            {
                try
                {
                    attachItem.ImgSourceByte = ImageHelper.GetPhotoThumbnailData(attachItem.BackUpFilePath);
                }
                catch (Exception ex)
                {
                    attachItem.ImgSourceByte = null;
                    LogMessager.WriteInfo("Get App Photo Ex:" + ex.ToString());
                }
            }

            if (attachItem.ImgSourceByte != null)
            {
                if (System.Windows.Application.Current == null)
                    return;

                // The bitmap is created on the UI thread, and the calling thread waits until that
                // is done. IsLoadedThumbnail is set only after a successful conversion.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        attachItem.AttachmentThumbnail = ImageHelper.ConvertBytesToBitmapSource(attachItem.ImgSourceByte);
                        attachItem.IsLoadedThumbnail = true;

                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("create thumbnail photo fail" + ex.ToString());
                    }
                }));
            }
        }

        /// <summary>
        /// Compares the lower-cased name's ending with six image extensions. Null or any other
        /// ending gives false, so "photo.JPG" gives true and "photo.webp" gives false.
        /// </summary>
        private bool CheckImage(string filename)
        {
            if (filename == null)
                return false;
            if (!filename.ToLower().EndsWith(".jpg") && !filename.ToLower().EndsWith(".jpeg") && !filename.ToLower().EndsWith(".png") && !filename.ToLower().EndsWith(".gif") && !filename.ToLower().EndsWith(".bmp") && !filename.ToLower().EndsWith(".tiff"))
                return false;
            return true;
        }



        /// <summary>
        /// 获取操作的条目
        /// </summary>
        /// <param name="isAllItem"></param>
        /// <returns></returns>
        public List<NoteItemViewModel> GetOperationItems(bool isAllItem)
        {
            // Returns all items, or only the checked ones. It returns null when the result would
            // be empty.
            if (DataItems == null)
                return null;

            List<NoteItemViewModel> retItems = null;

            // Example: with 5 items of which 2 are checked, true returns all 5 and false returns
            // the 2 checked ones.
            if (isAllItem)
            {
                retItems = DataItems.ToList();
            }
            else
            {
                var selectedItems = DataItems.Where(m => m.IsCheck).ToList();

                if (selectedItems != null)
                {
                    retItems = selectedItems;
                }
            }

            if (retItems != null && retItems.Count() > 0)
            {
                // The inherited totalCount changes only when a non-empty list is returned.
                totalCount = retItems.Count;
                LogMessager.WriteInfo("icloudNote Total Count:" + totalCount);
                return retItems.ToList();
            }

            return null;
        }

        /// <summary>
        /// 已选中数量
        /// </summary>
        /// <returns></returns>
        public override int GetSelectCount()
        {
            // Counts the checked items, and gives 0 for a null or empty list.
            if (DataItems == null || DataItems.Count == 0)
            {
                return 0;
            }

            var selectList = DataItems.Where(m => m.IsCheck).ToList();

            if (selectList != null && selectList.Count() > 0)
            {
                return selectList.Count();
            }

            return 0;
        }

        /// <summary>
        /// 统计数据
        /// </summary>
        public int StatisticalData()
        {
            // This local variable hides the inherited totalCount, so the count stored by
            // GetOperationItems is left unchanged.
            int totalCount = 0;

            if (DataItems != null)
            {
                totalCount = DataItems.Count;
            }

            // Passes the current number of list items, with 0 as the second argument.
            StatisticalDatas(totalCount, 0);

            return totalCount;
        }

        #region 线程操作

        /// <summary>
        /// Only sets IsSuspend; no thread is touched here.
        /// </summary>
        public override void SuspendThread()
        {
            IsSuspend = true;
        }

        /// <summary>
        /// 开始导入或导出
        /// </summary>
        public override void BeginSetThread()
        {
            // Clears the pause flag, then calls ResetThread from the base class.
            IsSuspend = false;
            ResetThread();
        }

        /// <summary>
        /// 停止导入和导出
        /// </summary>
        public override void StopThread()
        {
            // Stopping clears any pause and sets IsSkip before ResetThread is called.
            IsSuspend = false;
            IsSkip = true;
            ResetThread();
        }
        #endregion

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

        public override void ExportData(bool isAllExport)
        {
        }

        public override void ExportToAndroid(ARDeviceInfo androidDevice)
        {
            if (DataItems.Count >= 0)
            {
                List<ImportAndroidTempData> dataList = new List<ImportAndroidTempData>();

                ImportAndroidTempData androidTemp = new ImportAndroidTempData();
                androidTemp.IsiCloudData = true;
                androidTemp.ItemCategory = MenuItemCategory.Notes;

                foreach (var item in DataItems)
                {
                }
            }
        }

        private void iCloudDataToAndroidData()
        {
        }
    }
}
