/*
 * Exports the selected text-message conversations of a device backup as TXT, HTML or PDF files,
 * copies their attachments, or hands Merge and Clone work to MessageRecoverDetail.
 * StartRecoveryData is the entry point and picks the path from the format given to the
 * constructor. For file exports, GetRecoverSMSData first chooses and trims the conversations and
 * counts their messages into TotalCount. One writer method then makes a file per conversation,
 * adding to SuccessCount and CurrCount by message counts. The RecoveryCaches singleton supplies
 * the export folder and save paths, and the IsSkip flag shared with the attachment copy stops
 * later work once the disk fills.
 */
namespace DeviceRecoverDLL.RecoveryDevice.Message
{
    using System = global::System;
#region 引用
using DeviceRecoverDLL.Html;
using DeviceRecoverDLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using global::System;
using global::System.Collections.Generic;
using global::System.IO;
using global::System.Linq;
using ToolsHelper.RegisterInfo;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

#endregion

    /// <summary>
    /// 短信数据恢复
    /// </summary>
    public class MessageRecover : RecoverBase
    {
        #region definition
        /// <summary>
        /// Called with the path of each PDF file that was created; in this class pageIndex is
        /// always 1 and lastPage always true. Returning true is the only way that conversation's
        /// messages count as recovered.
        /// </summary>
        public delegate bool TransferSignleFile(int pageIndex, bool lastPage, string filePath);
        public event TransferSignleFile _signleFileExported;
        /// <summary>
        /// Receives the path of each HTML file that was written.
        /// </summary>
        public event Action<string> EventFileExportPath;
        /// <summary>
        /// Its handlers are attached to each MessageHTMLRecovery made for an HTML or PDF export.
        /// </summary>
        public event Func<string, string> ConvertFileEvent;

        /// <summary>
        /// When true, the free-version limit on local exports is not applied. StartRecoveryData
        /// sets it back to false at its end, so a caller must set it again before each call that
        /// needs it.
        /// </summary>
        public bool isPrintExport = false;

        /// <summary>
        /// Chooses the branch StartRecoveryData takes: Merge, Clone, TEXT, or HTML and PDF.
        /// </summary>
        private RecoveryFormat _recoveryFormat;

        #endregion

        #region constructor
        /// <summary>
        /// 初始化恢复数据基类
        /// </summary>
        public MessageRecover(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }
        #endregion

        #region method
        #region 开始执行恢复

        /// <summary>
        /// 开始执行恢复
        /// </summary>
        /// <returns></returns>
        public override bool StartRecoveryData()
        {
            // Merge and Clone skip the export folder, the message count and the failure count.
            // Only the other formats fill TotalCount and FailureCount.
            LogMessager.WriteInfo("-------Start Recovery message--------");

            bool flagValue = false;

            if (this._recoveryFormat == RecoveryFormat.Merge)//合并
            {
                LogMessager.WriteInfo("StartMergeData method=> Merge message.");
                // RecoverDataDal must hold an SMSDataDAL here, or the cast throws
                // InvalidCastException.
                MessageRecoverDetail recover = new MessageRecoverDetail((SMSDataDAL)RecoverDataDal);
                flagValue = recover.StartMergeData();
            }
            else if (this._recoveryFormat == RecoveryFormat.Clone)//克隆
            {
                MessageRecoverDetail recover = new MessageRecoverDetail((SMSDataDAL)RecoverDataDal);
                LogMessager.WriteInfo("StartMergeData method=> Clone message.");
                flagValue = recover.StartCloneData();
            }
            else
            {
                RecoveryCaches recover = RecoveryCaches.CreateInstence();
                //创建导出文件夹
                if (!recover.CreateRecoverExportPath(RecoveryDataEnum.Message))
                {
                    return false;
                }

                //获取查询出来选中的短信数据
                int totalCount = 0;
                // GetRecoverSMSData returns null when RecoverDataDal is null, but it leaves
                // totalCount at 0 then, so the check below returns before smsList is used.
                List<SMSChatModel> smsList = GetRecoverSMSData(ref totalCount);     
                if (totalCount == 0)
                {
                    LogMessager.WriteInfo("Recovery sms data is null.");
                    return false;
                }
                this.TotalCount = totalCount;

                switch (this._recoveryFormat)
                {
                    case RecoveryFormat.TEXT:
                        // Attachments are copied only for TXT exports and only if writing the text
                        // files did not set IsSkip.
                        flagValue = CreateTextMethod(smsList);
                        //恢复附件
                        if (!IsSkip)
                        {
                            RecoveryMessageAttachment(smsList);
                        }
                        break;
                    case RecoveryFormat.HTML:
                    case RecoveryFormat.PDF:
                        flagValue = CreateHtmlMethod(smsList, _recoveryFormat);
                        break;
                    default:
                        break;
                }
                // Failures are derived, not counted. Example: 50 selected messages with 45 written
                // gives FailureCount 5. If the TXT disk-full branch reset SuccessCount, all 50
                // count as failed.
                this.FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            }

            LogMessager.WriteInfo("-------Recovery sms end--------");

            isPrintExport = false;
            return flagValue;
        }


        /// <summary>
        /// Builds the export list in two passes. First it applies the free-version limit to the
        /// selected conversations, then it narrows each conversation to its selected messages and
        /// adds their number to msgTotalCount, which the caller must pass in as 0.
        /// </summary>
        private System.Collections.Generic.List<SqliteDAO.Model.SMSChatModel> GetRecoverSMSData(ref int msgTotalCount)
        {
            if (this.RecoverDataDal == null)
            {
                LogMessager.WriteInfo("SMSDataDal is null.");
                return null;
            }


            List<SMSChatModel> smsList = new List<SMSChatModel>();
            SMSDataDAL smsDal = (SMSDataDAL)this.RecoverDataDal;

            if (smsDal.SMSItemList != null)
            {
                RecoveryCaches recover = RecoveryCaches.CreateInstence();
                //获取要恢复的数据
                List<SMSChatModel> list = smsDal.SMSItemList.FindAll(n => n.IsSelected == true);
                if (list != null && list.Count > 0)
                {
                    //对本地进行恢复时对免费版数据进行限制
                    if (!IsiCloudBackup)
                    {
                        if (!SoftwareInfo.IsRegister && this.isPrintExport == false)
                        {
                            // The quota counts every message in a conversation, selected or not,
                            // because the filter for selected messages runs after this loop.
                            int freecnt = recover.FreeItem;
                            for (int i = 0; i < list.Count; i++)
                            {
                                // Example with FreeItem 10 and conversations of 4 and 8 messages:
                                // the first is added whole and 6 remain. The second is larger than
                                // 6, so a copy holding its first 6 messages is added and the loop
                                // stops.
                                if (list[i].MsgModelList.Count > freecnt)
                                {
                                    if (freecnt == 0)
                                    {
                                        break;
                                    }
                                    // The conversation is copied before it is cut, and only the
                                    // copy in smsList gets the shorter message list.
                                    SMSChatModel smodel = ObjectCloneManager<SMSChatModel, SMSChatModel>.Trans(list[i]);

                                    smodel.MsgModelList = smodel.MsgModelList.GetRange(0, freecnt);   
                                    smsList.Add(smodel);
                                    break;
                                }
                                freecnt = freecnt - list[i].MsgModelList.Count;
                                smsList.Add(list[i]);
                            }
                        }
                        else
                        {
                            smsList.AddRange(list);
                        }
                    }

                    //获取要恢复的具体短信记录
                    foreach (SMSChatModel smsDetailSms in smsList)
                    {
                        // A conversation with no selected messages keeps its whole message list
                        // but adds nothing to the count. A conversation added whole above is the
                        // same object as in SMSItemList, so this assignment also changes the list
                        // held there.
                        List<MessageModel> smsDetailList = smsDetailSms.MsgModelList.FindAll(m => m.IsSelected == true);

                        if (smsDetailList != null && smsDetailList.Count > 0)
                        {
                            smsDetailSms.MsgModelList = smsDetailList;
                            msgTotalCount = msgTotalCount + smsDetailList.Count;
                        }
                    }
                }
            }

            return smsList;
        }

        /// <summary>
        /// 恢复短信附件
        /// </summary>
        private void RecoveryMessageAttachment(List<SMSChatModel> smsList)
        {
            // Gathers the attachment details of every message in every exported conversation into
            // one list. The copy runs only when at least one detail is found.
            List<AttachDetailModel> smsAttachList = null;

            if (smsList != null && smsList.Count > 0)
            {
                smsAttachList = new List<AttachDetailModel>();
                foreach (SMSChatModel sms in smsList)
                {
                    List<MessageModel> msgList = sms.MsgModelList;
                    if (msgList != null && msgList.Count > 0)
                    {
                        foreach (MessageModel msg in msgList)
                        {
                            List<AttachmentModel> attachList = msg.AttachmentList;
                            if (attachList != null && attachList.Count > 0)
                            {
                                foreach (AttachmentModel attach in attachList)
                                {
                                    if (attach.AttachDetailList != null && attach.AttachDetailList.Count > 0)
                                    {
                                        smsAttachList.AddRange(attach.AttachDetailList);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (smsAttachList != null && smsAttachList.Count > 0)
            {
                StartRecoveryAttachment(smsAttachList, true);
            }
        }

        /// <summary>
        /// 恢复短信附件
        /// </summary>
        /// <returns></returns>
        public bool StartRecoveryAttachment(List<AttachDetailModel> smsAttachList, bool isInSMS)
        {
            // Returns false only when the list is empty or the export folder cannot be made. When
            // the copy stops early, it still returns true.
            if (smsAttachList == null || smsAttachList.Count == 0)
            {
                return false;
            }

            RecoveryCaches recover = RecoveryCaches.CreateInstence();

            if (!recover.CreateSMSAttachExportPath(RecoveryDataEnum.MessageAttach, isInSMS))
            {
                return false;
            }


            #region Recovery Data
            //每次恢复前清零
            CurrCount = 0;
            foreach (AttachDetailModel attachModel in smsAttachList)
            {
                // IsSkip is read before each file, so a full disk here or during the text export
                // stops the remaining copies.
                if (IsSkip)
                {
                    break;
                }

                string fileName = Tools.CorrectFileName(attachModel.FileName);

                string name = Tools.TryGetFileNameWithoutExtension(fileName, true);
                // If the corrected name has no part before its extension, the full name is used as
                // the base.
                if (String.IsNullOrEmpty(name))
                {
                    name = fileName;
                }
                string extension = Tools.TryGetExtension(fileName);

                string savePath = recover.CommonSaveFilePath(name, extension, true);

                int copyStatus = Tools.TryCopyFile(attachModel.AttCachePath, savePath);
                // A failed copy for any reason other than a full disk is ignored, and the
                // attachment still advances progress.
                if (copyStatus != 0)
                {
                    if (copyStatus == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                    {
                        IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }
                }

                CurrCount++;

                OnRecoveryCountProgress();
            }
            #endregion
            return true;
        }
        #endregion

        #region Create Methods

        /// <summary>
        /// Writes one text file per conversation and always returns true. Results are reported per
        /// conversation through ResultDataManager, and per message through SuccessCount and
        /// CurrCount.
        /// </summary>
        private bool CreateTextMethod(List<SMSChatModel> smsList)
        {

            MessageTXTRecovery messageTxtReco = new MessageTXTRecovery();
            string extension = ".txt";
            messageTxtReco.Culture = this.Culture;

            RecoveryCaches recover = RecoveryCaches.CreateInstence();
            for (int i = 0; i < smsList.Count; i++)
            {
                SMSChatModel smsChatModel = smsList[i];
                // Once IsSkip is set, every remaining conversation is recorded as skipped instead
                // of written.
                if (IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(smsChatModel.ContactName);
                    continue;
                }
                // Called before each conversation is written.
                CheckSuspendThread();

                string name = messageTxtReco.GetFileName(smsChatModel);
                if (String.IsNullOrEmpty(name))
                {
                    name = "Unknown";
                }

                // Progress moves before the path and the file are written, so conversations that
                // fail below still advance it. It moves by the conversation's messages, as
                // TotalCount counts messages.
                CurrCount += smsChatModel.MsgModelList == null ? 0 : smsChatModel.MsgModelList.Count;
                OnRecoveryCountProgress();

                string savePath = recover.CommonSaveFilePath(name, extension, true);

                if (String.IsNullOrEmpty(savePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    // A conversation with no save path, or with no content below, is only logged.
                    // It is not added to the failed collection, but FailureCount still counts its
                    // messages because SuccessCount does not grow.
                    continue;
                }

                List<string> contents = messageTxtReco.CreateDataContent(smsChatModel);
                if (contents == null)
                {
                    LogMessager.WriteInfo(String.Format("create {0} data is failed.", this._recoveryFormat.ToString()));
                    continue;
                }

                int status = RecoveryHelp.CommonSaveDataToFile(savePath, contents);
                if (status != 0)
                {
                    // A status of -39 takes the same path as a full disk. It resets SuccessCount
                    // to 0 so that every message counts as failed, sets IsSkip, raises the
                    // disk-space event and marks this conversation and all later ones as failed
                    // before leaving the loop.
                    if (status == -39)
                    {
                        this.SuccessCount = 0;
                        IsSkip = true;
                        OnDiskSpaceException();
                        for (int j = i; j < smsList.Count; j++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(smsList[j].ContactName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                        break;
                    }
                    // Any other nonzero status fails only this conversation, and the loop goes on.
                    ResultDataManager.getInstence().AddFailedToCollection(smsChatModel.ContactName);
                    LogMessager.WriteInfo(String.Format("save {0} file failed.", this._recoveryFormat.ToString()));
                }
                else
                {
                    int messageCount = smsChatModel.MsgModelList == null ? 0 : smsChatModel.MsgModelList.Count;
                    this.SuccessCount += messageCount;
                }

                contents.Clear();
                contents = null;
            }
            return true;
        }

        /// <summary>
        /// 创建HTM文档与PDF文档
        /// </summary>
        /// <param name="smsList"></param>
        /// <param name="recoveryFormat"></param>
        /// <returns></returns>
        private bool CreateHtmlMethod(List<SMSChatModel> smsList, RecoveryFormat recoveryFormat)
        {
            //将程序根目录hxml目录下的图片拷贝到img目录

            CopyHtmlTempleteImage();
            MessageHTMLRecovery messageHTMLReco = new MessageHTMLRecovery();

            // This adds whatever handlers ConvertFileEvent holds at this moment. If it has none,
            // nothing is attached.
            messageHTMLReco.ConvertFileEvent += ConvertFileEvent;

            string extension = ".html";
            messageHTMLReco.Culture = this.Culture;

            RecoveryCaches recover = RecoveryCaches.CreateInstence();
            for (int i = 0; i < smsList.Count; i++)
            {
                SMSChatModel smsChatModel = smsList[i];

                if (IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(smsChatModel.ContactName);
                    continue;
                }
                CheckSuspendThread();

                string name = messageHTMLReco.GetFileName(smsChatModel);
                if (String.IsNullOrEmpty(name))
                {
                    name = "Unknown";
                }
                // Long names are cut to 80 characters and marked. A 100-character name becomes its
                // first 80 characters plus "(...)", which is 85 characters. The TXT export does
                // not shorten names.
                if (name.Length > 80)
                {
                    name = name.Substring(0, 80) + "(...)";
                }
                string savePath = recover.CommonSaveFilePath(name, extension, true);
                if (String.IsNullOrEmpty(savePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }

                
                messageHTMLReco.CreateDataContent(smsChatModel);

                // The PDF and HTML formats differ only in the source type given to HtmlCreater. It
                // writes under SaveRecoveryPath, and the path of the result is read back from the
                // first chat model of the convertor.
                HtmlCreater creater = new HtmlCreater(recoveryFormat == RecoveryFormat.PDF ? HtmlSourceType.PDF : HtmlSourceType.HTML);
                HtmlChatConvertor convertor = new HtmlChatConvertor(smsChatModel);
                creater.Create(convertor, recover.SaveRecoveryPath);

                string filePath = convertor.ChatModels[0].exportPath;
                // Success depends on whether the exported file exists on disk, not on a value
                // returned by the create call.
                if (File.Exists(filePath))
                {
                    if (recoveryFormat == RecoveryFormat.PDF)
                    {
                        // With no handler attached to _signleFileExported, the call returns null,
                        // so the PDF's messages are not counted as recovered.
                        bool? boolValue = OnSignleFileExported(1, true, filePath);
                        if (boolValue == true)
                        {
                            int messageCount = smsChatModel.MsgModelList == null ? 0 : smsChatModel.MsgModelList.Count;
                            this.SuccessCount += messageCount;
                        }
                    }
                    else if (recoveryFormat == RecoveryFormat.HTML)
                    {
                        // HTML files add their messages to the count and are reported.
                        int messageCount = smsChatModel.MsgModelList == null ? 0 : smsChatModel.MsgModelList.Count;
                        this.SuccessCount += messageCount;
                        if (this.EventFileExportPath != null)
                        {
                            this.EventFileExportPath(filePath);
                        }
                    }
                }
                else
                {
                    LogMessager.WriteInfo(String.Format("create {0} data is failed.", this._recoveryFormat.ToString()));
                }

                // Progress advances by the conversation's messages, as TotalCount counts messages.
                CurrCount += smsChatModel.MsgModelList == null ? 0 : smsChatModel.MsgModelList.Count;
                OnRecoveryCountProgress();
            }
            return true;
        }

        /// <summary>
        /// Raises _signleFileExported and returns null when nothing is subscribed. With several
        /// subscribers, the result of the last one invoked is returned.
        /// </summary>
        protected bool? OnSignleFileExported(int pageIndex, bool lastPage, string file)
        {
            return this._signleFileExported?.Invoke(pageIndex, lastPage, file);
        }

        /// <summary>
        /// Copies the images from the program folder's htmltemp/message/img into an img folder
        /// under SaveRecoveryPath, so the exported HTML files can find them. If htmltemp or message
        /// is missing, nothing is copied.
        /// </summary>
        private void CopyHtmlTempleteImage()
        {
            RecoveryCaches recover = RecoveryCaches.CreateInstence();
            string temdir = System.IO.Path.Combine(Tools.GetStartupPath(), "htmltemp");
            if (Directory.Exists(temdir))
            {
                temdir = System.IO.Path.Combine(temdir, "message");
            }
            if (!string.IsNullOrEmpty(temdir) && Directory.Exists(temdir))
            {
                temdir = System.IO.Path.Combine(temdir, "img");
                string dir = System.IO.Path.Combine(recover.SaveRecoveryPath, "img");
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                string[] imgs = Directory.GetFiles(temdir);
                string exportimg = "";
                string imgname = "";
                foreach (var img in imgs)
                {
                    imgname = Path.GetFileName(img);
                    exportimg = Path.Combine(dir, imgname);
                    // An image already in the export folder is deleted and then copied over again,
                    // so the export always gets the template's current files.
                    if (File.Exists(exportimg))
                    {
                        File.Delete(exportimg);
                    }
                    if (File.Exists(img))
                    {
                        FileInfo info = new FileInfo(img);
                        info.CopyTo(exportimg, true);
                    }
                }
            }
        }

        #endregion

        public override void CleanCachesData()
        {
        }

        #endregion
    }
}
