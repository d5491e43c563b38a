/*
 * Exports Viber chats and attachments from a backup. It either merges them into a device database
 * or writes one file per conversation to the recovery folder. StartRecoveryViberData picks the
 * path from the RecoveryFormat given to the constructor: CTDevice hands the DAL and the two backup
 * paths to ViberDeviceRecovery, while HTML and TEXT go through CreateHtmlMethod or
 * CreateTextMethod once the export folder exists. The export loops and StartRecoveryAttachment
 * share the base-class counters CurrCount, TotalCount and SuccessCount, the IsSkip flag, and the
 * RecoveryCaches singleton that supplies every save path. StartRecoveryData clones the app data
 * into the database instead of merging it.
 */
using DeviceRecoverDLL.Interface;
using DeviceRecoverDLL.RecoveryDevice.Viber;
using DeviceRecoverDLL.Utility;
using Newtonsoft.Json;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using System.Windows;
using ToolsHelper.RegisterInfo;

namespace DeviceRecoverDLL.RecoveryDevice.App
{
    public class ViberRecovery : RecoverBase
    {
        /// <summary>
        /// Set once in the constructor. It decides whether StartRecoveryViberData merges into a
        /// database or writes HTML or text files, and it is also printed in the failure log lines.
        /// </summary>
        private RecoveryFormat _recoveryFormat;

        public ViberRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            this._recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// Start recovery messago to pc.
        /// </summary>
        public bool StartRecoveryViberData(List<ViberChatModel> messageList, Func<ViberMessageModel, String, string> recoveryEvent)
        {
            bool result = false;

            LogMessager.WriteInfo("-------Start Recovery Viber Message To PC--------");
            //没有短信，直接返回false
            if (null == messageList || messageList.Count == 0)
            {
                return result;
            }

            // CurrCount is reset on every run so progress counts from zero. SuccessCount is not
            // reset here: the database branch overwrites it and the export loops add to it.
            this.CurrCount = 0;

            // Database branch: both backup paths must be set, or the method returns false without
            // touching the DAL.
            if (this._recoveryFormat == RecoveryFormat.CTDevice)
            {
                // proccess data
                if (String.IsNullOrEmpty(SourceBackupPath)) return false;
                if (String.IsNullOrEmpty(CurrentBackupPath)) return false;

                // RecoverDataDal must be a ViberDataDAL here; the cast throws InvalidCastException
                // for any other DAL type.
                var tempDal = (ViberDataDAL)RecoverDataDal;
                result = new ViberDeviceRecovery(tempDal, SourceBackupPath, CurrentBackupPath).MergeInsertDataToDataBase();

                // The success count is read from the DAL after the merge as the sum of its
                // SuccessCount and DelSuccessCount, replacing any earlier value.
                this.SuccessCount = tempDal.SuccessCount + tempDal.DelSuccessCount;
                LogMessager.WriteInfo("insert line data complete! result:" + result.ToString());
            }
            else
            {
                //创建Device_RE文件夹
                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.Line))
                {
                    return false;
                }

                // TotalCount is the number of conversations, matching CurrCount, which goes up
                // once per conversation in the export loops.
                this.TotalCount = messageList.Count;

                // Any other format matches no case and leaves result false.
                switch (this._recoveryFormat)
                {
                    case RecoveryFormat.HTML:
                        result = this.CreateHtmlMethod(messageList, recoveryEvent);
                        break;

                    case RecoveryFormat.TEXT:
                        result = this.CreateTextMethod(messageList);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// 数据
        /// </summary>
        /// <param name="smsList"></param>
        /// <returns></returns>
        private bool CreateTextMethod(List<ViberChatModel> smsList)
        {
            // Writes one .txt file per conversation. Each pass first honours a suspend request and
            // IsSkip, then raises CurrCount before any failure, so progress still advances for
            // chats dropped for a missing path or content. The method returns true even if every
            // file failed.
            var bV = new ViberTXTRecovery();
            var dataFormate = ".txt";
            bV.Culture = Culture;
            var recoveryCaches = RecoveryCaches.CreateInstence();
            foreach (var message in smsList)
            {
                CheckSuspendThread();
                if (IsSkip) break;

                var fileName = bV.GetViberFileName(message);
                // An empty cleaned contact name would give an empty file name, so "Unknown" is
                // used instead.
                if (string.IsNullOrEmpty(fileName)) fileName = "Unknown";
                CurrCount++;
                OnRecoveryCountProgress();

                var filePath = recoveryCaches.CommonSaveFilePath(fileName, dataFormate, true);
                if (string.IsNullOrEmpty(filePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }

                //创建数据内容
                var resultList = bV.CreateWDataContent(message);
                if (resultList == null)
                {
                    LogMessager.WriteInfo(String.Format("create {0} data is failed.", this._recoveryFormat.ToString()));
                    continue;
                }

                //导出txt文件
                var result = RecoveryHelp.CommonSaveDataToFile(filePath, resultList);
                if (result == 0)
                {
                    // bV.SuccessCount is reset inside CreateWDataContent for each chat, so this
                    // adds that chat's messages plus copied attachments.
                    SuccessCount += bV.SuccessCount;
                }
                else
                {
                    // On -39 the run stops: SuccessCount is cleared, IsSkip makes the loop break
                    // at once on any later pass, and OnDiskSpaceException notifies listeners.
                    if (result == -39)
                    {
                        SuccessCount = 0;
                        this.IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }
                    LogMessager.WriteInfo(String.Format("save {0} file failed.", this._recoveryFormat.ToString()));
                }
                // Drops this chat's lines before the next chat is built.
                resultList.Clear();
                resultList = null;
            }
            return true;
        }

        /// <summary>
        /// Same loop as CreateTextMethod but for .html files. The template images are copied into
        /// the export folder first, recoveryEvent is passed to the HTML builder, and each saved
        /// path is reported through OnEventFileExportPath.
        /// </summary>
        private bool CreateHtmlMethod(List<ViberChatModel> smsList, Func<ViberMessageModel, String, string> recoveryEvent)
        {
            this.CopyHtmlTempleteImage();
            var bV = new ViberHTMLRecovery();
            var dataFormate = ".html";
            bV.Culture = Culture;
            var recoveryCaches = RecoveryCaches.CreateInstence();
            foreach (var message in smsList)
            {
                CheckSuspendThread();
                if (IsSkip) break;

                var fileName = bV.GetWFileName(message);
                if (string.IsNullOrEmpty(fileName)) fileName = "Unknown";
                CurrCount++;
                OnRecoveryCountProgress();

                var filePath = recoveryCaches.CommonSaveFilePath(fileName, dataFormate, true);
                if (string.IsNullOrEmpty(filePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }

                //创建数据内容
                var resultList = bV.CreateWDataContent(message, recoveryEvent);
                if (resultList == null)
                {
                    LogMessager.WriteInfo(String.Format("create {0} data is failed.", this._recoveryFormat.ToString()));
                    continue;
                }

                //导出html文件
                var result = RecoveryHelp.CommonSaveDataToFile(filePath, resultList);
                if (result == 0)
                {
                    // Only files saved with result 0 are reported as exported paths.
                    OnEventFileExportPath(filePath);
                    SuccessCount += bV.SuccessCount;
                }
                else
                {
                    if (result == -39)
                    {
                        SuccessCount = 0;
                        this.IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }
                    LogMessager.WriteInfo(String.Format("save {0} file failed.", this._recoveryFormat.ToString()));
                }
                resultList.Clear();
                resultList = null;
            }
            return true;
        }

        /// <summary>
        /// Copies every file from htmltemp/message/img under the startup folder into an img folder
        /// under SaveRecoveryPath, replacing any copies already there.
        /// </summary>
        private void CopyHtmlTempleteImage()
        {
            var recoveryCaches = RecoveryCaches.CreateInstence();
            //把模板的img文件拷贝到恢复数据的目录下面
            var imgTempPath = Path.Combine(Tools.GetStartupPath(), "htmltemp");
            // If htmltemp is missing, imgTempPath stays at htmltemp, so the next Directory.Exists
            // check also fails and nothing is copied.
            if (Directory.Exists(imgTempPath))
            {
                imgTempPath = Path.Combine(imgTempPath, "message");
            }
            if (!String.IsNullOrEmpty(imgTempPath)
                && Directory.Exists(imgTempPath))
            {
                imgTempPath = Path.Combine(imgTempPath, "img");
                var imgPath = Path.Combine(recoveryCaches.SaveRecoveryPath, "img");
                if (!Directory.Exists(imgPath))
                {
                    Directory.CreateDirectory(imgPath);
                }

                var fileArry = Directory.GetFiles(imgTempPath);
                var exportPath = "";
                var fileName = "";
                foreach (var file in fileArry)
                {
                    fileName = Path.GetFileName(file);
                    exportPath = Path.Combine(imgPath, fileName);
                    // The target is deleted before CopyTo, which also overwrites. A source file
                    // that vanishes between GetFiles and the copy is skipped by the Exists check.
                    if (File.Exists(exportPath))
                        File.Delete(exportPath);

                    if (!File.Exists(file))
                        continue;
                    var fi = new FileInfo(file);
                    fi.CopyTo(exportPath, true);
                }
            }
        }

        /// <summary>
        /// Start recovery line attachment.
        /// </summary>
        public bool StartRecoveryAttachment(List<LineAttachModel> smsAttachList, bool isInSMS)
        {
            //没有短信，直接返回false
            if (null == smsAttachList || smsAttachList.Count == 0)
            {
                return false;
            }
            //创建Device_RE文件夹
            var cacheIns = RecoveryCaches.CreateInstence();
            // Attachments go to their own export folder made by CreateLineAttachExportPath, with
            // isInSMS passed through unchanged. If that folder can't be made, the method returns
            // false before any counter changes.
            if (!cacheIns.CreateLineAttachExportPath(RecoveryDataEnum.LineAttach, isInSMS))
            {
                return false;
            }

            TotalCount = smsAttachList.Count();
            CurrCount = 0;
            SuccessCount = 0;
            foreach (var attach in smsAttachList)
            {
                CheckSuspendThread();
                if (IsSkip) break;
                // The title is cleaned into a valid file name and split into name and extension.
                // The whole cleaned title is used as the name when the split yields none.
                var title = Tools.CorrectFileName(attach.AttachTitle);
                var fileName = Tools.TryGetFileNameWithoutExtension(title, true);
                if (string.IsNullOrEmpty(fileName))
                    fileName = title;
                var extention = Tools.TryGetExtension(title);
                var filePath = cacheIns.CommonSaveFilePath(fileName, extention, true);

                var result = Tools.TryCopyFile(attach.AttachLocalPath, filePath);

                // Only -39, disk full, stops the loop. Other copy errors fall through but are not
                // counted as successes.
                if (result != 0)
                {
                    if (result == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                    {
                        this.IsSkip = true;
                        this.OnDiskSpaceException();
                        break;
                    }
                }
                // CurrCount rises for every attachment that doesn't hit the disk-space stop,
                // failed copies included, while SuccessCount counts only copies that returned 0.
                this.CurrCount++;
                if (result == 0)
                {
                    SuccessCount += 1;
                }
                OnRecoveryCountProgress();
            }
            // Returns true whenever the loop ran, even after a disk-space stop.
            return true;
        }

        /// <summary>
        /// Clean caches data.
        /// </summary>
        public override void CleanCachesData()
        {
        }

        /// <summary>
        /// Start recovery data to deveice.
        /// </summary>
        public override bool StartRecoveryData()
        {
            // Uses the same backup-path checks and DAL cast as the CTDevice branch of
            // StartRecoveryViberData, but calls CloneAppDataToDataBase in place of
            // MergeInsertDataToDataBase.
            bool state = false;
            // Called for its effect only; the returned instance is not kept.
            InfoHelpSingle.CreateInstence();
            if (String.IsNullOrEmpty(SourceBackupPath)) return false;
            if (String.IsNullOrEmpty(CurrentBackupPath)) return false;

            var dal = (ViberDataDAL)RecoverDataDal;
            state = new ViberDeviceRecovery(dal, SourceBackupPath, CurrentBackupPath).CloneAppDataToDataBase();
            this.SuccessCount = dal.SuccessCount + dal.DelSuccessCount;

            LogMessager.WriteInfo("insert line data complete! result:" + state.ToString());
            return state;
        }
    }
}
