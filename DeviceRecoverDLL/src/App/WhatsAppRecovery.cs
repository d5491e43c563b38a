/*
 * Exports selected WhatsApp chat sessions and their attachments, or writes them back into a device
 * backup. StartRecoveryWData either merges the sessions into the backup database through
 * WhatsAppDeviceRecovery or writes one export file per session through WhatsAppTXTRecovery or the
 * HTML creator. StartRecoveryAttachment copies attachment files on its own. Each loop shares
 * CurrCount, SuccessCount and IsSkip with the base class, calls CheckSuspendThread before each
 * item, and raises progress events as it goes. Output folders come from the RecoveryCaches
 * singleton, so its export path must be created before the per-item loops run.
 */
using DeviceRecoverDLL.Html;
using DeviceRecoverDLL.RecoveryDevice.Message;
using DeviceRecoverDLL.RecoveryDevice.WhatsApp;
using DeviceRecoverDLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model.AppDataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DeviceRecoverDLL.RecoveryDevice.App
{
    /// <summary>
    /// Each public entry point works in the format fixed at construction; CTDevice writes into a
    /// backup, while TEXT, HTML and PDF write files under the cache's save path.
    /// </summary>
    public class WhatsAppRecovery : RecoverBase
    {
        private RecoveryFormat _recoveryFormat = RecoveryFormat.TEXT;
        private WhatsAppDataDAL _dataDal;
        private string _sourceBackupPath = "";
        private string _currentBackupPath = "";

        /// <summary>
        /// The format cannot be changed later, so one instance serves only one kind of output.
        /// </summary>
        public WhatsAppRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            this._recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// Returns false when the list is empty, when either backup path is missing for CTDevice,
        /// or when the export folder cannot be created; for any format other than the four handled
        /// it also returns false.
        /// </summary>
        public bool StartRecoveryWData(List<ChatSessionModel> messageList)
        {
            bool ret = false;
            ToolsHelper.SysLog.LogMessager.WriteInfo("-------Start Recovery WhatsApp Message--------");
            if (messageList == null || messageList.Count() == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Select WhatsApp data is null.");
                return ret;
            }

            // Progress restarts at zero on every call, so the same instance can be reused for
            // several runs.
            this.CurrCount = 0;

            // In CTDevice mode messageList is only checked for being non-empty; the records to
            // merge come from the data access object set on the base class.
            if (this._recoveryFormat == RecoveryFormat.CTDevice)
            {
                if (string.IsNullOrEmpty(this.SourceBackupPath))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(this.CurrentBackupPath))
                {
                    return false;
                }

                // The cast throws if RecoverDataDal is not a WhatsAppDataDAL.
                WhatsAppDataDAL wAppDataDal = (WhatsAppDataDAL)RecoverDataDal;

                WhatsAppDeviceRecovery deviceRecover = new WhatsAppDeviceRecovery(wAppDataDal, SourceBackupPath, CurrentBackupPath);
                ret = deviceRecover.MergeInsertDataToDataBase();

                // Both inserted and deleted rows count as successes, for example 12 inserted plus
                // 3 deleted gives 15.
                this.SuccessCount = wAppDataDal.SuccessCount + wAppDataDal.DelSuccessCount;

                ToolsHelper.SysLog.LogMessager.WriteInfo("insert WhatsApp data complete! result:" + ret);
            }
            else
            {
                // The export folder has to exist before the per-session writers build their file
                // paths from the cache.
                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.WhatsApp))
                {
                    return false;
                }

                // TotalCount is the number of sessions, matching CurrCount, which advances once per session.
                this.TotalCount = messageList.Count;

                switch (this._recoveryFormat)
                {
                    case RecoveryFormat.TEXT:
                        ret = this.CreateTextMethod(messageList);
                        break;
                    case RecoveryFormat.HTML:
                    case RecoveryFormat.PDF:
                        ret = this.CreateHtmlMethod(messageList, this._recoveryFormat);
                        break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Copies each attachment file into the attachment export folder; returns false only for
        /// empty input or when the folder cannot be created, and true even if the loop stopped
        /// early.
        /// </summary>
        public bool StartRecoveryAttachment(List<WAmessageAttachModel> smsAttachList, bool isInSMS)
        {
            if (smsAttachList == null || smsAttachList.Count == 0)
            {
                return false;
            }

            RecoveryCaches cacheOpt = RecoveryCaches.CreateInstence();
            if (!cacheOpt.CreateWhatsAppAttachExportPath(RecoveryDataEnum.WhatsAppAttach, isInSMS))
            {
                return false;
            }

            // Both counters are reset here, unlike StartRecoveryWData, which leaves SuccessCount
            // to the export loops.
            this.CurrCount = 0;
            this.SuccessCount = 0;
            // Base time for names of attachments with no usable title; it moves forward one second
            // per use.
            DateTime tempDate = DateTime.Now;
            int nullCount = 0;

            foreach (WAmessageAttachModel _msgAttach in smsAttachList)
            {
                // Entries without a local path are skipped before the progress counter moves, so
                // CurrCount can end below the list size.
                if (string.IsNullOrEmpty(_msgAttach.RealAttachLocalPath))
                {
                    continue;
                }

                // This may block while paused; a skip request then ends the loop.
                this.CheckSuspendThread();
                if (this.IsSkip)
                {
                    break;
                }

                string srcPath = _msgAttach.RealAttachLocalPath;

                // Missing source files still count toward progress but not toward success, and
                // only the first 10 are logged so a large set of missing files does not flood the
                // log.
                if (!File.Exists(srcPath))
                {
                    if (nullCount < 10)
                    {
                        nullCount++;

                        ToolsHelper.SysLog.LogMessager.WriteInfo("Source path is not exit.: " + srcPath);
                    }
                }
                else
                {
                    string title = ToolsHelper.Tool.Tools.CorrectFileName(_msgAttach.AttachTitle);
                    string name = ToolsHelper.Tool.Tools.TryGetFileNameWithoutExtension(title, true);
                    // Untitled attachments get a timestamp name; starting at 10:00:00 the first
                    // becomes 10:00:01 and the next 10:00:02, so they do not collide.
                    if (string.IsNullOrEmpty(name))
                    {
                        tempDate = tempDate.AddSeconds(1);
                        name = tempDate.ToString("yyyyMMddHHmmss");
                    }
                    string ex = ToolsHelper.Tool.Tools.TryGetExtension(title);
                    string distFile = cacheOpt.CommonSaveFilePath(name, ex, true);

                    int ret = ToolsHelper.Tool.Tools.TryCopyFile(srcPath, distFile);
                    if (ret != 0)
                    {
                        // Running out of disk space stops the whole run and raises the disk-space
                        // event instead of trying the remaining files.
                        if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                        {
                            this.IsSkip = true;
                            this.OnDiskSpaceException();
                            break;
                        }
                    }

                    // Any other non-zero copy result falls through but is not counted as a
                    // success.
                    if (ret == 0)
                    {
                        this.SuccessCount += 1;
                    }
                }

                // Progress advances for every attempted file, whether it was copied or not.
                this.CurrCount++;
                this.OnRecoveryCountProgress();
            }

            return true;
        }

        /// <summary>
        /// Writes one text file per session; always returns true, and failures show only as log
        /// lines and a lower SuccessCount.
        /// </summary>
        private bool CreateTextMethod(List<ChatSessionModel> smsList)
        {
            WhatsAppTXTRecovery whatsAppTxtRecovery = new WhatsAppTXTRecovery();
            string fileExtension = ".txt";

            whatsAppTxtRecovery.Culture = this.Culture;
            RecoveryCaches cacheOpt = RecoveryCaches.CreateInstence();

            foreach (ChatSessionModel messageModel in smsList)
            {
                this.CheckSuspendThread();
                if (this.IsSkip)
                {
                    break;
                }

                // The chat name, cleaned for use as a file name, names the output file; an empty
                // name falls back to "Unknown".
                string fileName = whatsAppTxtRecovery.GetWFileName(messageModel);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Unknown";
                }

                // Progress moves before the file is written, so sessions that fail later still
                // count as processed.
                this.CurrCount++;
                this.OnRecoveryCountProgress();

                string distFilePath = ToolsHelper.Tool.CommonTools.GetAvailablePath(cacheOpt.CommonSaveFilePath(fileName, fileExtension, true));
                if (String.IsNullOrEmpty(distFilePath))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }

                List<string> _recoveryData = whatsAppTxtRecovery.CreateWDataContent(messageModel);
                if (_recoveryData == null)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("create {0} data is failed.", this._recoveryFormat.ToString()));
                    continue;
                }

                // A result of -39 is treated as disk full: the run's SuccessCount is reset to
                // zero, the loop stops and the disk-space event fires.
                int ret = RecoveryHelp.CommonSaveDataToFile(distFilePath, _recoveryData);
                if (ret != 0)
                {
                    if (ret == -39)
                    {
                        this.SuccessCount = 0;
                        this.IsSkip = true;
                        this.OnDiskSpaceException();
                        break;
                    }
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("save {0} file failed.", this._recoveryFormat.ToString()));
                    continue;
                }

                // The writer resets its own SuccessCount for each session, so this adds only that
                // session's messages and attachments.
                this.SuccessCount += whatsAppTxtRecovery.SuccessCount;

                _recoveryData.Clear();
                _recoveryData = null;
            }


            return true;
        }

        /// <summary>
        /// Running total for PDF output that counts only sessions whose export handler returned
        /// true.
        /// </summary>
        int PDFSuccessCount = 0;
        /// <summary>
        /// Builds an HTML page per session, optionally turning it into a PDF through the
        /// single-file event; the template images are copied first so the pages can reference them.
        /// </summary>
        private bool CreateHtmlMethod(List<ChatSessionModel> smsList, RecoveryFormat format)
        {
            PDFSuccessCount = 0;
            this.CopyHtmlTempleteImage();

            WhatsAppHTMLRecovery whatsAppHtmlRecovery = new WhatsAppHTMLRecovery();
            string fileExtension = ".html";
            whatsAppHtmlRecovery.Culture = this.Culture;
            RecoveryCaches cacheOpt = RecoveryCaches.CreateInstence();

            foreach (ChatSessionModel messageModel in smsList)
            {
                this.CheckSuspendThread();
                if (this.IsSkip)
                {
                    break;
                }

                string fileName = whatsAppHtmlRecovery.GetWFileName(messageModel);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Unknown";
                }

                this.CurrCount++;
                this.OnRecoveryCountProgress();

                string distFilePath = ToolsHelper.Tool.CommonTools.GetAvailablePath(cacheOpt.CommonSaveFilePath(fileName, fileExtension, true));
                if (String.IsNullOrEmpty(distFilePath))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }

                // PDF output uses the PDF page source and HTML output uses the WhatsApp one; the
                // result is written under the cache's save path.
                HtmlCreater htmlCreater = new HtmlCreater(format == RecoveryFormat.PDF ? HtmlSourceType.PDF : HtmlSourceType.WhatsApp);
                HtmlChatConvertor htmlConvertor = new HtmlChatConvertor(messageModel);

                htmlCreater.Create(htmlConvertor, cacheOpt.SaveRecoveryPath);

                this.SuccessCount += htmlConvertor.SuccessCount;

                // The page counts as produced only if a file exists at the path computed above;
                // otherwise the session is logged and skipped.
                if (File.Exists(distFilePath))
                {
                    if (format == RecoveryFormat.PDF)
                    {
                        // A missing handler returns null, which is not true, so that session's
                        // items are left out of the PDF total.
                        if (this.OnSignleFileExported(1, true, distFilePath) == true)
                        {
                            this.PDFSuccessCount += htmlConvertor.SuccessCount;
                        }

                        // For PDF, SuccessCount is replaced by the PDF total; if session A adds 5
                        // and its handler returns true, and session B adds 3 and its handler
                        // returns false, SuccessCount goes 5, then 8, then back to 5.
                        this.SuccessCount = this.PDFSuccessCount;
                    }
                    else if (format == RecoveryFormat.HTML)
                    {
                        this.OnEventFileExportPath(distFilePath);
                    }                    
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("create {0} data is failed.", this._recoveryFormat.ToString()));
                    continue;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the images under the startup folder's htmltemp/message/img into an img folder
        /// under the save path, overwriting existing copies.
        /// </summary>
        private void CopyHtmlTempleteImage()
        {
            RecoveryCaches cacheOpt = RecoveryCaches.CreateInstence();

            string htmlTempImgPath = Path.Combine(ToolsHelper.Tool.Tools.GetStartupPath(), "htmltemp");

            // When htmltemp is missing the path keeps pointing at it, so the next check fails and
            // nothing is copied.
            if (Directory.Exists(htmlTempImgPath))
            {
                htmlTempImgPath = Path.Combine(htmlTempImgPath, "message");
            }

            if (!string.IsNullOrEmpty(htmlTempImgPath) && Directory.Exists(htmlTempImgPath))
            {
                htmlTempImgPath = Path.Combine(htmlTempImgPath, "img");

                string distFilePath = Path.Combine(cacheOpt.SaveRecoveryPath, "img");
                if (!Directory.Exists(distFilePath))
                {
                    Directory.CreateDirectory(distFilePath);
                }

                string[] _files = Directory.GetFiles(htmlTempImgPath);

                string distFile = "";
                string srcFile = "";
                foreach (string _file in _files)
                {
                    srcFile = Path.GetFileName(_file);
                    
                    distFile = Path.Combine(distFilePath, srcFile);
                    // The old copy is deleted first, and the copy then overwrites anyway, so a
                    // stale image is never kept.
                    if (File.Exists(distFile))
                    {
                        File.Delete(distFile);
                    }

                    if (File.Exists(_file))
                    {
                        FileInfo fi = new FileInfo(_file);
                        fi.CopyTo(distFile, true);
                    }
                }
            }

        }

        /// <summary>
        /// Cache cleanup is not supported here; any call throws.
        /// </summary>
        public override void CleanCachesData()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Same preconditions as the CTDevice branch, but it clones the app data into the backup
        /// database instead of merging selected sessions.
        /// </summary>
        public override bool StartRecoveryData()
        {
            bool ret = false;
            if (string.IsNullOrEmpty(this.SourceBackupPath))
            {
                return false;
            }
            if (string.IsNullOrEmpty(this.CurrentBackupPath))
            {
                return false;
            }

            WhatsAppDataDAL wAppDataDal = (WhatsAppDataDAL)RecoverDataDal;

            WhatsAppDeviceRecovery deviceRecover = new WhatsAppDeviceRecovery(wAppDataDal, SourceBackupPath, CurrentBackupPath);
            ret = deviceRecover.CloneAppDataToDataBase();

            this.SuccessCount = wAppDataDal.SuccessCount + wAppDataDal.DelSuccessCount;

            ToolsHelper.SysLog.LogMessager.WriteInfo("insert WhatsApp data complete! result:" + ret);

            return ret;
        }

        /// <summary>
        /// Raised once per produced file in PDF mode; the handler's return value decides whether
        /// that file's items count as exported.
        /// </summary>
        public event MessageRecover.TransferSignleFile _signleFileExported;

        /// <summary>
        /// Returns null when no handler is attached.
        /// </summary>
        protected bool? OnSignleFileExported(int pageIndex, bool lastPage, string file)
        {
            return this._signleFileExported?.Invoke(pageIndex, lastPage, file);
        }
    }
}
