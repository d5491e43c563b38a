/*
 * Exports Android message threads, one file per conversation thread, either as plain text or as
 * HTML pages with attachments saved beside them. Each export walks the inherited
 * androidMessageList, derives a file name from the thread name, builds the content as a list of
 * lines, and hands it to SingleTransfer to write. A write result of -39 ends the run and marks the
 * remaining threads as skipped. For HTML, the bubble images are copied into ExportFolder\img
 * first, then CreateDataContent rebuilds the shared _smsbuilderList per thread through the head,
 * body, bubble and end helpers. Attachments come from local copies, from thumbnails converted on
 * the UI thread, or from downloads through the view model's _httpSMS. Progress flows through
 * SuccessCount, which counts messages, and the base class events, and the thread list is cleared
 * and nulled after each export.
 */
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.Transfer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using ToolsHelper.Tool;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using ToolsHelper.ResultData;
using AndroidTransfer.Utilities;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Export.GenerateFile
{
    /// <summary>
    /// Relies on the base class for the thread list, output folder, counters, skip and suspend
    /// checks, progress events and page title. All members share one instance's fields, so one
    /// export should run per instance at a time.
    /// </summary>
    public class ExportSMSGenerateFile : GenerateRecoverBase
    {
        /// <summary>
        /// Line buffer for the HTML page of the thread being built. CreateDataContent replaces it
        /// per thread and every Create*Html and Generate*Html helper appends to it, so those
        /// helpers only work after it has been assigned.
        /// </summary>
        private List<string> _smsbuilderList;
        private ARMessageViewModel _messageVM;
        /// <summary>
        /// Corrected thread name shown, HTML-encoded, as the page heading. It is set by
        /// CreateDataContent before GenerateMessageBodyHtml reads it.
        /// </summary>
        private string smsName = "";
        /// <summary>
        /// Last message date of the current thread, set per thread in CreateDataContent.
        /// </summary>
        private string smsTime = "";
        /// <summary>
        /// Root folder for saved attachments, ExportFolder\MessageAtta, set by CreateHtmlMethod. If
        /// CreateDataContent ran before it, the per-thread folder would be combined from an empty
        /// root and land relative to the working directory.
        /// </summary>
        private string smsAttaPath = "";
        /// <summary>
        /// Folder for a second copy of downloaded attachments, copied from the view model. When it
        /// is empty or missing, the temp copy is not made.
        /// </summary>
        private string _tempSavePath = "";

        /// <summary>
        /// A null view model leaves _messageVM null and _tempSavePath empty. The export still runs,
        /// but every branch that downloads through _httpSMS is passed over, so only
        /// already-downloaded images reach the page.
        /// </summary>
        public ExportSMSGenerateFile(ARMessageViewModel messageVM)
        {
            if (messageVM != null)
            {
                _messageVM = messageVM;
                _tempSavePath = messageVM._tempSavePath;
            }
        }

        #region TXT格式
        /// <summary>
        /// Writes one .txt per thread into ExportFolder and returns true whether the loop finishes
        /// or breaks. Failures therefore show only in ResultDataManager and the log.
        /// </summary>
        public override bool CreateTextMethod()
        {
            // SuccessCount counts exported messages, not threads: CreateTXTDataContent raises it
            // for every row it writes.
            SuccessCount = 0;
            SingleTransfer transfer = SingleTransfer.GetInstance();
            DataCount = androidMessageList.Count;
            string extension = ".txt";
            for (int i = 0; i < androidMessageList.Count; i++)
            {
                AndroidMessageDataModel smsModel = androidMessageList[i];

                // IsSkip is tested before each thread, and the loop continues rather than breaks.
                // Once it is set, every remaining thread is added to the skip list by name and no
                // file is written.
                if (IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(smsModel.ThreadsName);
                    continue;
                }
                // Here the suspend check follows the skip test; CreateHtmlMethod does it the other
                // way round.
                CheckSuspendThread();

                //导出后文件以发送人id命名
                string fileName = GetFileName(smsModel.ThreadsName);
                // An empty corrected name falls back to the fixed name Unknown, so several unnamed
                // threads share this base name.
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Unknown";
                }
                // A null or empty path means no file can be made for this thread. It is logged and
                // passed over without being added to the failed or skip lists.
                string filePath = transfer.CommonSaveFilePath(ExportFolder, fileName, extension, true);
                if (string.IsNullOrEmpty(filePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                // Announced before the content is built, so listeners see the thread name even
                // when no file ends up written.
                OnTransferFileInfoEvent(fileName);
                // Null when the thread or its message list is null. Nothing is then written, and
                // the thread is neither counted nor listed as failed.
                List<string> dataList = CreateTXTDataContent(smsModel);
                if (dataList != null)
                {
                    // 0 means success. -39 is the out-of-disk-space code, the same value
                    // CopyResFileToFolder and CopyFileToFolder return for that case.
                    int transDataRes = transfer.CommonSaveDataToFile(filePath, dataList, false);
                    //如果对文件写入时，抛出磁盘空间不足异常，终止后续记录导出，并将后续记录列为跳过
                    if (transDataRes != 0)
                    {
                        if (transDataRes == -39)
                        {
                            // Starts at j = i, so the thread whose write failed is also recorded
                            // as skipped. For example, with 5 threads and a failure at i = 2,
                            // threads 2, 3 and 4 get the no-disk-space skip reason.
                            for (int j = i; j < androidMessageList.Count; j++)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(androidMessageList[j].ThreadsName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                            }
                            break;
                        }
                        //如果这次失败不是磁盘空间不足，记录失败信息
                        ResultDataManager.getInstence().AddFailedToCollection(smsModel.ThreadsName);
                    }
                    // Reported after every thread, with SuccessCount already including this
                    // thread's messages.
                    OnTransferResultEvent(SuccessCount);
                    dataList.Clear();
                    dataList = null;
                }
            }
            // The list is cleared and set to null after the run, so it must be assigned again
            // before any later export on this instance.
            androidMessageList.Clear();
            androidMessageList = null;
            return true;
        }
        #endregion

        #region PDF格式
        /// <summary>
        /// Produces no file and reports success, leaving ExportFolder and the counters untouched.
        /// </summary>
        public override bool CreatePdfMethod()
        {
            return true;
        }

        #endregion

        #region html格式
        private void CopyHtmlTempleteImage()
        {
            string soucreImg = Path.Combine(Tools.GetStartupPath(), "htmltemp");
            // If htmltemp is missing, soucreImg stays on htmltemp itself, which then fails the
            // existence test below, so nothing is copied.
            if (Directory.Exists(soucreImg))
            {
                soucreImg = Path.Combine(soucreImg, "message");
            }
            if (!string.IsNullOrEmpty(soucreImg) && Directory.Exists(soucreImg))
            {
                soucreImg = Path.Combine(soucreImg, "img");
                string saveHtmlImagePath = Path.Combine(ExportFolder, "img");
                if (!Directory.Exists(saveHtmlImagePath))
                {
                    Directory.CreateDirectory(saveHtmlImagePath);
                }
                string[] files = Directory.GetFiles(soucreImg);
                string targetpath = "";
                string fileName = "";
                foreach (var file in files)
                {
                    fileName = Path.GetFileName(file);
                    targetpath = Path.Combine(saveHtmlImagePath, fileName);
                    // An existing target is deleted first and the copy also overwrites, so images
                    // left by an earlier export into the same folder are replaced.
                    if (File.Exists(targetpath))
                    {
                        File.Delete(targetpath);
                    }
                    if (File.Exists(file))
                    {
                        FileInfo finfo = new FileInfo(file);
                        finfo.CopyTo(targetpath, true);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one .html per thread. Returns false only when ExportFolder is empty, and true
        /// otherwise, whatever happened to individual threads.
        /// </summary>
        public override bool CreateHtmlMethod()
        {
            SuccessCount = 0;
            if (string.IsNullOrEmpty(ExportFolder))
            {
                LogMessager.WriteInfo("Save message path is null!");
                return false;
            }
            // Must be set before the loop, because CreateDataContent builds each thread's
            // attachment folder from it.
            smsAttaPath = Path.Combine(ExportFolder, "MessageAtta");
            SingleTransfer transfer = SingleTransfer.GetInstance();
            DataCount = androidMessageList.Count;
            string extension = ".html";
            //复制模版图片到导出目录
            CopyHtmlTempleteImage();
            for (int i = 0; i < androidMessageList.Count; i++)
            {
                AndroidMessageDataModel smsModel = androidMessageList[i];
                // The suspend check comes first here. IsSkip breaks the loop, so only the current
                // thread is listed as skipped and the later threads are not listed at all.
                CheckSuspendThread();
                if (IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(smsModel.ThreadsName);
                    break;
                }

                //导出后文件以发送人id命名
                string fileName = GetFileName(smsModel.ThreadsName);
                // An empty corrected name falls back to the local time as yyyyMMddhhmmss, with hh
                // being a 12-hour hour. Two unnamed threads written within the same second
                // therefore get the same base name.
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = DateTime.Now.ToString("yyyyMMddhhmmss");
                }
                string filePath = transfer.CommonSaveFilePath(ExportFolder, fileName, extension, true);
                if (string.IsNullOrEmpty(filePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                OnTransferFileInfoEvent(fileName);
                // Null when the thread's SMSList is null; that thread then gets no file and no
                // entry in any list.
                List<string> dataList = CreateDataContent(smsModel);
                if (dataList != null)
                {
                    int transDataRes = transfer.CommonSaveDataToFile(filePath, dataList, false);

                    //如果对文件写入时，抛出磁盘空间不足异常，终止后续记录导出，并将后续记录列为跳过
                    if (transDataRes != 0)
                    {
                        if (transDataRes == -39)
                        {
                            // Same rule as the text export: the failing thread and every later one
                            // are recorded as skipped, and the run stops.
                            for (int j = i; j < androidMessageList.Count; j++)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(androidMessageList[j].ThreadsName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                            }
                            break;
                        }
                    }
                    dataList.Clear();
                    dataList = null;
                }
            }
            // Progress is reported once after the loop here, in addition to the per-message
            // reports made inside CreateDataContent.
            OnTransferResultEvent(SuccessCount);
            // Consumed as in CreateTextMethod: the list must be reassigned before another export.
            androidMessageList.Clear();
            androidMessageList = null;
            return true;
        }

        /// <summary>
        /// 创建Txt文件头数据
        /// </summary>
        /// <returns></returns>
        public List<string> CreateTxtFileHeadData()
        {
            List<string> smsTXTHeadList = new List<string>
            {
                "-------------------------------------------------------------------------------------------------------------------",
                string.Format("Title\tDate\tContent")
            };
            return smsTXTHeadList;
        }

        /// <summary>
        /// Passes the thread name through Tools.CorrectFileName. Both exports treat an empty result
        /// as a missing name and pick their own fallback.
        /// </summary>
        public string GetFileName(string fileName)
        {
            return Tools.CorrectFileName(fileName);
        }

        /// <summary>
        /// Builds the text lines for one thread: the thread name, a dash separator, a
        /// Date/Type/Message header, then one tab-separated row per message that has text.
        /// </summary>
        public List<string> CreateTXTDataContent(AndroidMessageDataModel smsModel)
        {
            // ToList takes a snapshot of SMSList, so the loop below works on a fixed list.
            List<ChildMMSModel> smsModelList = smsModel?.SMSList?.ToList();
            if (smsModel == null || smsModelList == null)
            {
                LogMessager.WriteInfo("Create SMS Content is Null!");
                return null;
            }
            List<string> txtFileList = new List<string>();
            txtFileList.Add(smsModel.ThreadsName);
            txtFileList.Add("-------------------------------------------------------------------------------------------------------------------");
            string contentStr = string.Format("\t{0}\t\t        {1}\t\t\t{2}\t\t\t\t\t\t", "Date", "Type", "Message");
            txtFileList.Add(contentStr);
            foreach (ChildMMSModel item in smsModelList)
            {
                // IsSkip stops this thread midway; the rows gathered so far are still returned and
                // written.
                if (IsSkip)
                    break;
                CheckSuspendThread();
                string smsContent = item.MessageContent;
                // Non-blank content is used directly, and any parts of that message are ignored.
                if (!string.IsNullOrWhiteSpace(smsContent))
                {
                    // The date uses hh, a 12-hour hour with no AM/PM marker, so 13:05:00 and
                    // 01:05:00 both print as 01:05:00. OutBox messages are labelled Sent and every
                    // other type Read.
                    string dateStr = item.CreateDateTime.ToString("MM/dd/yyyy hh:mm:ss");
                    string readStr = item.MsgType == MessageType.OutBox ? "Sent" : "Read";
                    txtFileList.Add(string.Format("{0}\t\t{1}\t\t\t{2}\t\t\t\t\t\t", dateStr, readStr, smsContent));
                    SuccessCount++;
                    OnTransferResultEvent(SuccessCount);
                }
                else if (item.PartList != null)
                {
                    //多部分短信
                    bool hasText = false;
                    // A message with blank content and no parts, or with parts but no non-empty
                    // text, gives no row and is not counted.
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < item.PartList.Count; i++)
                    {
                        // None parts are ignored, and Text parts add their text to the row.
                        if (item.PartList[i].AttachPartType == MMSPartEnum.None) continue;
                        if (item.PartList[i].AttachPartType == MMSPartEnum.Text)
                        {
                            if (!string.IsNullOrEmpty(item.PartList[i].Text))
                            {
                                // AppendLine after an added \n leaves each text part followed by a
                                // blank line. Parts A and B therefore give A, an empty line, B, an
                                // empty line, all inside one row.
                                sb.AppendLine(string.Format("{0}\n", item.PartList[i].Text));
                                hasText = true;
                            }
                            continue;
                        }
                        if (_messageVM?._httpSMS == null) continue;
                        foreach (MessagePartModel itemPart in item.PartList)
                        {
                            if (itemPart.AttachPartType == MMSPartEnum.None) continue;
                            if (item.PartList[i].AttachPartType == MMSPartEnum.Text
                                && !string.IsNullOrEmpty(item.PartList[i].Text))
                            {
                                sb.AppendLine(string.Format("{0}\n", item.PartList[i].Text));
                                hasText = true;
                            }
                        }
                    }
                    if (hasText)
                    {
                        // Same date and Sent/Read rule as plain messages. The row counts as one
                        // message however many parts it has.
                        string dateStr = item.CreateDateTime.ToString("MM/dd/yyyy hh:mm:ss");
                        string readStr = item.MsgType == MessageType.OutBox ? "Sent" : "Read";
                        txtFileList.Add(string.Format("{0}\t\t{1}\t\t\t{2}\t\t\t\t\t\t", dateStr, readStr, sb.ToString()));
                        SuccessCount++;
                        OnTransferResultEvent(SuccessCount);
                    }
                }
            }
            return txtFileList;
        }

        /// <summary>
        /// Builds the complete HTML page for one thread into _smsbuilderList and returns it,
        /// writing image and media attachments to disk along the way. With a null model nothing is
        /// built and the current _smsbuilderList is returned as it is.
        /// </summary>
        public List<string> CreateDataContent(AndroidMessageDataModel smsModel)
        {
            if (smsModel != null)
            {
                // The page title and heading name are set before the head and body helpers, which
                // read them.
                pageTitle = "Messages";
                smsName = GetFileName(smsModel.ThreadsName);
                smsTime = smsModel.LastMessageDate;
                // A fresh buffer per thread. CreateHtmlMethod clears the returned list after
                // writing it, and that list is this same object.
                _smsbuilderList = new List<string>();
                GenerateMessageHeadHtml();
                GenerateMessageBodyHtml();
                // Returning null here drops the head already built, so a thread with no message
                // list gets no file.
                if (smsModel.SMSList == null) return null;
                List<ChildMMSModel> smsModelList = smsModel.SMSList.ToList();
                if (smsModelList == null) return null;
                try
                {
                    string partMediaSavePath;
                    // Each message gets a date line in 24-hour yyyy/MM/dd HH:mm:ss form, then one
                    // bubble per text part or attachment. It is counted once at the end of its
                    // iteration, whatever was produced.
                    foreach (ChildMMSModel item in smsModelList)
                    {
                        ChildMMSModel smsItem = item;
                        _smsbuilderList.Add(string.Format("<p class=\"date\">{0}</p>", smsItem.CreateDateTime.ToString("yyyy/MM/dd HH:mm:ss")));
                        bool isIMessage = false;
                        // Only InBox messages go on the left. Every other type is passed as true
                        // and drawn on the right.
                        if (smsItem.MsgType == MessageType.InBox)
                        {
                            isIMessage = false;
                        }
                        else
                        {
                            isIMessage = true;
                        }

                        if (smsItem.PartList != null)
                        {
                            // Attachments go to MessageAtta\<raw thread name>, not the corrected
                            // file name. The folder is created even when none of the parts is an
                            // attachment.
                            partMediaSavePath = Path.Combine(smsAttaPath, smsModel.ThreadsName);
                            if (!Directory.Exists(partMediaSavePath))
                            {
                                Directory.CreateDirectory(partMediaSavePath);
                            }
                            for (int i = 0; i < smsItem.PartList.Count; i++)
                            {
                                string attName;
                                string attPath;
                                string newAttPath;
                                if (smsItem.PartList[i].AttachPartType == MMSPartEnum.None) continue;
                                if (smsItem.PartList[i].AttachPartType == MMSPartEnum.Image)
                                {
                                    attName = Path.GetFileName(smsItem.PartList[i].Cl);
                                    attPath = "";
                                    if (!string.IsNullOrEmpty(smsItem.PartList[i].Cl))
                                    {
                                        // The saved name is the part id plus the extension taken
                                        // from Cl, so PartId 12 with Cl photo.png gives 12.png.
                                        // Without Cl, Partname is used as it stands; without both,
                                        // the part's index is used, as in 0.jpg.
                                        attPath = Path.Combine(partMediaSavePath, smsItem.PartList[i].PartId + Path.GetExtension(smsItem.PartList[i].Cl));
                                    }
                                    else if (!string.IsNullOrEmpty(smsItem.PartList[i].Partname))
                                    {
                                        attPath = Path.Combine(partMediaSavePath, smsItem.PartList[i].Partname);
                                    }
                                    else
                                    {
                                        attPath = Path.Combine(partMediaSavePath, i + ".jpg");
                                    }
                                    // On a clash, the name becomes PartId(n) plus the Cl
                                    // extension, trying n = 1, 2 and so on until a free name is
                                    // found. If 12.png exists, 12(1).png is tried next. This also
                                    // replaces a Partname or index name with the PartId form.
                                    if (File.Exists(attPath))
                                    {
                                        int fileIndex = 1;
                                        while (true)
                                        {
                                            attName = smsItem.PartList[i].PartId + "(" + fileIndex + ")" + Path.GetExtension(smsItem.PartList[i].Cl);
                                            newAttPath = Path.Combine(partMediaSavePath, attName);
                                            if (!File.Exists(newAttPath))
                                            {
                                                attPath = newAttPath;
                                                break;
                                            }
                                            fileIndex++;
                                        }
                                    }
                                    // A part marked as downloaded is taken from its local copy, or
                                    // else rebuilt from the thumbnail held by the matching
                                    // conversation item.
                                    if (smsItem.PartList[i].IsDownloadSuccess)
                                    {
                                        if (!string.IsNullOrEmpty(smsItem.PartList[i].PartImagePath))
                                        {
                                            // File.Copy does not overwrite; the loop above keeps
                                            // attPath free. Any exception here ends the thread's
                                            // remaining messages through the outer catch.
                                            File.Copy(smsItem.PartList[i].PartImagePath, attPath);
                                        }
                                        else
                                        {
                                            byte[] partData = null;
                                            try
                                            {
                                                // The conversation item is matched by PartId. Any
                                                // exception here, including one from a null
                                                // SMSChildList, is swallowed and leaves partData
                                                // null.
                                                ConversationModel conversationModel = smsItem.SMSChildList.ToList().Find(conversation => conversation.PartId == smsItem.PartList[i].PartId);
                                                if (conversationModel != null && Application.Current != null)
                                                {
                                                    // The conversion runs on the application dispatcher
                                                    // thread, because WPF image objects can only be used
                                                    // on the thread that owns them unless frozen.
                                                    // Without Application.Current, no data is produced.
                                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        partData = ImageHelper.ConvertThumbnailImage((BitmapImage)conversationModel.ImageSource);
                                                    }));
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            // With no data, no file is written, and the
                                            // File.Exists test below then leaves the part out of
                                            // the page.
                                            if (partData != null)
                                            {
                                                SaveMessageAtta(attPath, partData);
                                            }
                                        }
                                        if (File.Exists(attPath))
                                        {
                                            // The same local path serves as both link and image
                                            // source, so the page shows the saved image itself.
                                            CreateAttachemntHtml(attPath, attPath, isIMessage);
                                        }
                                    }
                                    else if (_messageVM?._httpSMS != null)
                                    {
                                        // Parts not yet downloaded are fetched through _httpSMS.
                                        // The loop walks all parts, but ReferenceEquals lets only
                                        // the part at index i through, so each image part is
                                        // downloaded once.
                                        foreach (MessagePartModel part in smsItem.PartList)
                                        {
                                            if (part.AttachPartType == MMSPartEnum.None) continue;
                                            if (part.AttachPartType == MMSPartEnum.Image)
                                            {
                                                if (!ReferenceEquals(part, smsItem.PartList[i])) continue;
                                                // A null download skips the part: nothing is saved
                                                // and no bubble is added.
                                                byte[] attaData = _messageVM._httpSMS.GetMsgAttachment(part.AttachmentUrl);
                                                if (attaData == null) continue;
                                                if (!string.IsNullOrEmpty(_tempSavePath) && Directory.Exists(_tempSavePath))
                                                {
                                                    // The temp copy is named by the current tick count.
                                                    // On a clash the suffix is appended to the growing
                                                    // name, so 123 becomes 123(0), then 123(0)(1), and
                                                    // so on until a free name is found.
                                                    string tempName = DateTime.Now.Ticks.ToString();
                                                    string tempPath = Path.Combine(_tempSavePath, tempName);
                                                    if (File.Exists(tempPath))
                                                    {
                                                        int tempIndex = 0;
                                                        while (true)
                                                        {
                                                            tempName = tempName + "(" + tempIndex + ")";
                                                            tempPath = Path.Combine(_tempSavePath, tempName);
                                                            if (!File.Exists(tempPath))
                                                            {
                                                                break;
                                                            }
                                                            tempIndex++;
                                                        }
                                                    }
                                                    File.WriteAllBytes(tempPath, attaData);
                                                    // Records the temp copy on the part, so after this
                                                    // export it points at a local file.
                                                    part.PartImagePath = tempPath;
                                                }
                                                // The export copy is written whether or not the temp
                                                // copy was made, replacing any file at attPath.
                                                SaveMessageAtta(attPath, attaData);
                                                if (File.Exists(attPath))
                                                {
                                                    CreateAttachemntHtml(attPath, attPath, isIMessage);
                                                }
                                            }
                                            else if (smsItem.PartList[i].AttachPartType == MMSPartEnum.Text
                                                && !string.IsNullOrEmpty(smsItem.PartList[i].Text))
                                            {
                                                CreateMsgTextHtml(smsItem.PartList[i].Text, isIMessage);
                                            }
                                        }
                                    }
                                }
                                else if (smsItem.PartList[i].AttachPartType == MMSPartEnum.Text)
                                {
                                    // Empty text parts add no bubble.
                                    if (!string.IsNullOrEmpty(smsItem.PartList[i].Text))
                                    {
                                        CreateMsgTextHtml(smsItem.PartList[i].Text, isIMessage);
                                    }
                                }
                                else
                                {
                                    // Audio, video, contact and any other non-text, non-image part
                                    // is saved under the file name from Cl, with no renaming on a
                                    // clash. SaveMessageAtta replaces any file already there.
                                    attName = Path.GetFileName(smsItem.PartList[i].Cl);
                                    attPath = Path.Combine(partMediaSavePath, attName);
                                    // These parts are only produced through _httpSMS; without it
                                    // they are left out of the page.
                                    if (_messageVM?._httpSMS != null)
                                    {
                                        foreach (MessagePartModel part in smsItem.PartList)
                                        {
                                            if (part.AttachPartType == MMSPartEnum.None) continue;
                                            // Only Audio, Vcf and Video are handled, and again
                                            // only for the part at index i.
                                            if (part.AttachPartType == MMSPartEnum.Audio
                                                || part.AttachPartType == MMSPartEnum.Vcf
                                                || part.AttachPartType == MMSPartEnum.Video)
                                            {
                                                if (!ReferenceEquals(part, smsItem.PartList[i])) continue;
                                                byte[] attaData = _messageVM._httpSMS.GetMsgAttachment(part.AttachmentUrl);
                                                // Unlike the image branch, the export copy is saved
                                                // only when the temp folder exists and data arrived.
                                                // Otherwise the File.Exists test below decides
                                                // whether an earlier file at attPath is linked.
                                                if (!string.IsNullOrEmpty(_tempSavePath) && Directory.Exists(_tempSavePath) && attaData != null)
                                                {
                                                    string tempName = DateTime.Now.Ticks.ToString();
                                                    string tempPath = Path.Combine(_tempSavePath, tempName);
                                                    if (File.Exists(tempPath))
                                                    {
                                                        int tempIndex = 0;
                                                        while (true)
                                                        {
                                                            tempName = tempName + "(" + tempIndex + ")";
                                                            tempPath = Path.Combine(_tempSavePath, tempName);
                                                            if (!File.Exists(tempPath))
                                                            {
                                                                break;
                                                            }
                                                            tempIndex++;
                                                        }
                                                    }
                                                    File.WriteAllBytes(tempPath, attaData);
                                                    part.PartImagePath = tempPath;
                                                    SaveMessageAtta(attPath, attaData);
                                                }
                                                if (File.Exists(attPath))
                                                {
                                                    // The link goes to the saved file, while the image
                                                    // shown is a placeholder icon from GetTemplatePath,
                                                    // which is empty for types it does not list.
                                                    CreateAttachemntHtml(attPath, GetTemplatePath(partMediaSavePath, part.AttachPartType), isIMessage);
                                                }
                                            }
                                            else if (smsItem.PartList[i].AttachPartType == MMSPartEnum.Text
                                                && !string.IsNullOrEmpty(smsItem.PartList[i].Text))
                                            {
                                                CreateMsgTextHtml(smsItem.PartList[i].Text, isIMessage);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A message with no part list is shown as a single text bubble of
                            // MessageContent.
                            CreateMsgTextHtml(smsItem.MessageContent, isIMessage);
                        }
                        // Counted once per message, even when no bubble was added.
                        SuccessCount++;
                        OnTransferResultEvent(SuccessCount);
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the thread's remaining messages, but the page is still
                    // closed below and returned, so a partial page is written.
                    LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                }
                // Closes the two divs left open by GenerateMessageBodyHtml, then the document.
                GenerateMessageEndHtml();
            }
            return _smsbuilderList;
        }

        /// <summary>
        /// Returns the icon path shown for a media attachment. Audio and Video copy a resource
        /// image into the attachment folder and return the copy's path; Vcf returns contact.png in
        /// the template folder; every other type returns an empty string.
        /// </summary>
        private string GetTemplatePath(string targetfolder, MMSPartEnum type)
        {
            // The template folder is created if missing, even for types that do not use it. If the
            // startup path itself does not exist, that path is the one tested and created.
            string regexPath = Tools.GetStartupPath();
            if (Directory.Exists(regexPath))
            {
                regexPath = Path.Combine(regexPath, "htmltemp", "message", "img");
            }
            if (!Directory.Exists(regexPath))
            {
                Directory.CreateDirectory(regexPath);
            }

            string newFilePath = "";
            switch (type)
            {
                case MMSPartEnum.Audio:
                    // The resource location is looked up by key through LanguageResManager, and
                    // the copy's result code is ignored. newFilePath stays empty only if the copy
                    // fails before the target path is set.
                    CopyResFileToFolder(LanguageResManager.GetResourceValue("MessageDefVoiceImg"), targetfolder, ref newFilePath);
                    break;
                case MMSPartEnum.Video:
                    CopyResFileToFolder(LanguageResManager.GetResourceValue("DefaultVideosImg"), targetfolder, ref newFilePath);
                    break;
                case MMSPartEnum.Vcf:
                    // Built by string concatenation with a forward slash, giving a mixed-separator
                    // absolute path that goes unchanged into the img src attribute.
                    newFilePath = regexPath + @"/contact.png";
                    break;
                case MMSPartEnum.Html:
                    break;
                case MMSPartEnum.Image:
                    break;
                case MMSPartEnum.Gif:
                    break;
                case MMSPartEnum.Text:
                    break;
            }
            return newFilePath;
        }

        #endregion
        /// <summary>
        /// 将本地资源文件拷贝指定文件夹下
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="targetFolder"></param>
        /// <returns></returns>
        private int CopyResFileToFolder(string sourcePath, string targetFolder, ref string newFilePath)
        {
            int resultCode = -1;
            try
            {
                if (!Directory.Exists(targetFolder))
                {
                    Directory.CreateDirectory(targetFolder);
                }

                // The resource is resolved through WPF's Application.GetResourceStream. A failure
                // to resolve it is caught below, and newFilePath is left unchanged.
                Stream sourFileStream = Application.GetResourceStream(new Uri(sourcePath, UriKind.RelativeOrAbsolute)).Stream;
                // The file name is everything after the last '/', so Images/voice.png gives
                // voice.png. With no '/', LastIndexOf is -1 and the whole string is used.
                string fileName = sourcePath.Substring(sourcePath.LastIndexOf('/') + 1,
                    sourcePath.Length - sourcePath.LastIndexOf('/') - 1);

                string targetFilePath = Path.Combine(targetFolder, fileName);
                newFilePath = targetFilePath;
                // OpenOrCreate opens an existing file at that path instead of truncating it. The
                // share flags let other readers and writers open the file meanwhile.
                using (FileStream fileStream = new FileStream(targetFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    // The whole resource is read into one buffer sized from the stream length and
                    // written in a single call.
                    byte[] buffer = new byte[sourFileStream.Length];
                    sourFileStream.Read(buffer, 0, buffer.Length);
                    fileStream.Write(buffer, 0, buffer.Length);
                }
                resultCode = 0;
            }
            catch (IOException ex)
            {
                //out of space
                if (Tools.HResultPublic(ex) == 0x70)
                {
                    resultCode = -39;
                }
                else
                {
                    resultCode = -10;
                }
                LogMessager.WriteInfo("TryCopyFile IoException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            catch (Exception ex)
            {
                resultCode = -10;
                LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath, targetFolder));
                LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                LogMessager.WriteInfo("Message:" + ex.Message);
            }
            return resultCode;
        }

        /// <summary>
        /// 将本地文件拷贝指定文件夹下
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="targetFolder"></param>
        /// <returns></returns>
        private int CopyFileToFolder(string sourcePath, string targetFolder, ref string newFilePath)
        {
            int resultCode = -1;
            try
            {
                if (!Directory.Exists(targetFolder))
                {
                    Directory.CreateDirectory(targetFolder);
                }
                if (File.Exists(sourcePath))
                {
                    FileInfo fileInfo = new FileInfo(sourcePath);
                    string targetFilePath = Path.Combine(targetFolder, fileInfo.Name);
                    fileInfo.CopyTo(targetFilePath, true);

                }

                resultCode = 0;
            }
            catch (IOException ex)
            {
                //out of space
                if (Tools.HResultPublic(ex) == 0x70)
                {
                    resultCode = -39;
                }
                else
                {
                    resultCode = -10;
                }
                LogMessager.WriteInfo("TryCopyFile IoException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            catch (Exception ex)
            {
                resultCode = -10;
                LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath, targetFolder));
                LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                LogMessager.WriteInfo("Message:" + ex.Message);
            }
            return resultCode;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file at attaPath. Exceptions are not caught here;
        /// they reach CreateDataContent's catch and end that thread's remaining messages.
        /// </summary>
        private void SaveMessageAtta(string attaPath, byte[] attaData)
        {
            using (FileStream fsImage = new FileStream(attaPath, System.IO.FileMode.Create))
            {
                fsImage.Write(attaData, 0, attaData.Length);
                fsImage.Flush();
            }
        }

        /// <summary>
        /// Appends one text bubble: the text is HTML-encoded, then laid out as a 3x3 table whose
        /// corner and edge cells take their background images from the img folder. isread true,
        /// meaning any non-InBox message, floats right with the green suffix-3 classes; false
        /// floats left with the grey suffix-2 classes.
        /// </summary>
        private void CreateMsgTextHtml(string msgText, bool isread)
        {
            msgText = WebUtility.HtmlEncode(msgText);
            string tabClassName = "";
            string dlgClassName = "block_table";
            string suffix = "";
            if (isread)
            {
                suffix = "3";
                tabClassName = "right";

            }
            else
            {
                tabClassName = "left";
                suffix = "2";
            }
            // This outer div and the two opened on the next line are closed together by the last
            // line of this method.
            _smsbuilderList.Add(string.Format("<div class=\"{0}\">", dlgClassName));
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", tabClassName));
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", suffix));
            _smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", suffix));
            _smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", suffix));
            // Both branches emit the same middle row; only the suffix chosen above differs.
            if (isread)
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", suffix));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", suffix, msgText));
                _smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", suffix));
            }
            else
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", suffix));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", suffix, msgText));
                _smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", suffix));
            }
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", suffix));
            _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", suffix));
            _smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", suffix));
            _smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// Appends an attachment bubble with no border images: a link to attaPath that opens in a
        /// new window, around an image from imgPath, both HTML-encoded. An empty attaPath adds
        /// nothing, while an empty imgPath still adds the link with an empty img src.
        /// </summary>
        private void CreateAttachemntHtml(string attaPath, string imgPath, bool isread)
        {
            if (string.IsNullOrEmpty(attaPath))
            {
                return;
            }
            string tabClassName = "";
            if (isread)
            {
                tabClassName = "right";
            }
            else
            {
                tabClassName = "left";
            }
            _smsbuilderList.Add("<div class=\"block_table\">");
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", tabClassName));
            _smsbuilderList.Add(string.Format("<tr><td><a href=\"{0}\" target=\"_blank\"><img src=\"{1}\" /></a></td></tr></table>", WebUtility.HtmlEncode(attaPath), WebUtility.HtmlEncode(imgPath)));
            _smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// Text bubble with a different side rule. isread puts the bubble left in grey; otherwise
        /// it goes right, blue with no suffix when isimessage is true, or green with the outer div
        /// class cont_block when false.
        /// </summary>
        private void CreateMsgTextHtml(string msgText, bool isimessage, bool isread)
        {
            msgText = WebUtility.HtmlEncode(msgText);
            string tabClassName = "";
            string dlgClassName = "block_table";
            string suffix = "";
            if (isread)
            {
                tabClassName = "left";
                suffix = "2";
            }
            else
            {
                if (isimessage)
                {
                    suffix = "";
                }
                else
                {
                    suffix = "3";
                    dlgClassName = "cont_block";
                }
                tabClassName = "right";

            }
            _smsbuilderList.Add(string.Format("<div class=\"{0}\">", dlgClassName));
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", tabClassName));
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", suffix));
            _smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", suffix));
            _smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", suffix));

            // The middle row differs from the two-argument overload: the outer edge cell on the
            // text's far side uses bg_color instead of right_mid.
            if (isread)
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", suffix));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", suffix, msgText));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", suffix));
            }
            else
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", suffix));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", suffix, msgText));
                _smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", suffix));
            }
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", suffix));
            _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", suffix));
            _smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", suffix));

            _smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// Starts the document with the doctype, UTF-8 meta, page title and full style sheet. It
        /// must run first on a fresh _smsbuilderList and after pageTitle is set; pageTitle is
        /// inserted without encoding.
        /// </summary>
        private void GenerateMessageHeadHtml()
        {
            _smsbuilderList.Add("<!DOCTYPE html><html>");
            _smsbuilderList.Add("<head><meta charset=\"utf-8\" />");
            _smsbuilderList.Add(string.Format("<title>{0}</title>", pageTitle));
            _smsbuilderList.Add("<style type=\"text/css\">");
            _smsbuilderList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            _smsbuilderList.Add("body{ background: #eee}");
            _smsbuilderList.Add("img{border: none;max-width:320px;}");
            _smsbuilderList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            _smsbuilderList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            _smsbuilderList.Add(".cont{ background: #fff; padding: 18px; min-height: 300px; float: left;}");
            _smsbuilderList.Add(".cont h1{ width: 600px; height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}");
            _smsbuilderList.Add(".date{ font-size: 14px; color: #919191; margin: 20px 0 0 250px;}");
            _smsbuilderList.Add(".imessage{font-size: 14px;color: #919191;text-align: center;margin: 20px 0 -10px 0;}");
            _smsbuilderList.Add(".right{ float: right;}");
            _smsbuilderList.Add(".left{ float: left;}");
            // Border classes load their images from img/ relative to the page, which is why
            // CopyHtmlTempleteImage puts them in ExportFolder\img next to the .html files.
            _smsbuilderList.Add(".left_top{ width:14px;background:url(img/left_top.png) no-repeat;}");
            _smsbuilderList.Add(".right_top{ width: 14px;background:url(img/right_top.png) no-repeat;}");
            _smsbuilderList.Add(".right_mid{ background:url(img/right_mid.png) repeat-y;}");
            _smsbuilderList.Add(".left_bottom{background:url(img/left_bottom.png) no-repeat;}");
            _smsbuilderList.Add(".right_bottom{ width: 20px; height: 14px; background:url(img/right_bottom.png) no-repeat;}");
            _smsbuilderList.Add(".block_table{ width: 604px;  float: left; margin: 12px 0 0 0;}");
            _smsbuilderList.Add(".block_table tr td{ max-width: 302px;}");
            _smsbuilderList.Add(".left_top2{ width:22px;background:url(img/left_top2.png) no-repeat right;}");
            _smsbuilderList.Add(".right_top2{ width:14px; height:14px; background:url(img/right_top2.png) no-repeat;}");
            _smsbuilderList.Add(".right_mid2{ background:url(img/right_mid2.png) repeat-y right;}");
            _smsbuilderList.Add(".left_bottom2{background:url(img/left_bottom2.png) no-repeat left;  width: 22px; height: 14px; }");
            _smsbuilderList.Add(".right_bottom2{background:url(img/right_bottom2.png) no-repeat; }");
            _smsbuilderList.Add(".left_top3{ width:14px;background:url(img/left_top3.png) no-repeat;}");
            _smsbuilderList.Add(".right_top3{ width: 14px;background:url(img/right_top3.png) no-repeat;}");
            _smsbuilderList.Add(".right_mid3{ background:url(img/right_mid3.png) repeat-y;}");
            _smsbuilderList.Add(".left_bottom3{background:url(img/left_bottom3.png) no-repeat;}");
            _smsbuilderList.Add(".right_bottom3{ width: 20px; height: 14px; background:url(img/right_bottom3.png) no-repeat;}");
            // bg_color is blue, used by the three-argument overload for iMessage bubbles.
            // bg_color2 is the grey left side, and bg_color3 the green right side.
            _smsbuilderList.Add(".bg_color{ background: #20a8fe; color: #fff;}");
            _smsbuilderList.Add(".bg_color2{ background: #e9e9ed;}");
            _smsbuilderList.Add(".bg_color3{ background: #79eb60; color: #fff;}");
            _smsbuilderList.Add("</style></head>");
        }

        /// <summary>
        /// Opens body and the wrap and cont divs, then writes the banner and the HTML-encoded
        /// thread name. The two divs stay open for the message bubbles.
        /// </summary>
        private void GenerateMessageBodyHtml()
        {
            _smsbuilderList.Add("<body>");
            _smsbuilderList.Add("<div class=\"wrap\">");
            _smsbuilderList.Add(string.Format("<div class=\"top\">{0}</div>", pageTitle));
            _smsbuilderList.Add("<div class=\"cont\">");
            _smsbuilderList.Add(string.Format("<h1>{0}</h1>", WebUtility.HtmlEncode(smsName)));
        }

        /// <summary>
        /// Must come last. It closes exactly the two divs opened in GenerateMessageBodyHtml, since
        /// every bubble closes its own divs.
        /// </summary>
        private void GenerateMessageEndHtml()
        {
            _smsbuilderList.Add("</div>");
            _smsbuilderList.Add("</div>");
            _smsbuilderList.Add("</body></html>");
        }

    }
}
