/*
 * Copies selected voicemail recordings into export files, or hands the work to
 * VoicemailRecoverDetail when the recovery format is Merge or Clone. StartRecoveryData takes the
 * items flagged IsSelected from the inherited RecoverDataDal. StartRecoveryDataToPC takes a list
 * from the caller instead. Both reset CurrCount and TotalCount, create the voicemail export path,
 * copy each BackupPath to a save path, and update SuccessCount, progress events and the
 * ResultDataManager collections. A full disk sets the shared IsSkip flag, records the remaining
 * items as failed and ends the loop. Both methods return false only for empty input or an export
 * path that cannot be created.
 */
using DeviceRecoverDLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace DeviceRecoverDLL.RecoveryDevice.Voicemail
{
    public class VoicemailRecover : RecoverBase
    {
        /// <summary>
        /// Set at construction, it picks the branch in both recovery methods: Merge, Clone, or any
        /// other value for the plain file-copy path.
        /// </summary>
        private RecoveryFormat _recoveryFormat;
        public VoicemailRecover(AbstractData abstractData, RecoveryFormat recoveryFormat) : base(abstractData)
        {
            this._recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// Returns null only when RecoverDataDal is missing. Otherwise it returns a new list, which
        /// is empty when VoiceMailList is null or nothing is selected; the caller treats null and
        /// empty alike.
        /// </summary>
        private List<VoiceMailModel> GetRecoverVoiceMailData()
        {
            if (this.RecoverDataDal == null)
            {
                LogMessager.WriteInfo("VoiceMailDataDAL is null.");
                return null;
            }
            List<VoiceMailModel> list = new List<VoiceMailModel>();
            // RecoverDataDal must be a VoiceMailDataDAL; any other type makes this cast throw
            // InvalidCastException.
            VoiceMailDataDAL voiceMailDataDAL = (VoiceMailDataDAL)this.RecoverDataDal;
            if (voiceMailDataDAL.VoiceMailList != null)
            {
                List<VoiceMailModel> selectedList = voiceMailDataDAL.VoiceMailList.FindAll((VoiceMailModel n) => n.IsSelected);
                if (selectedList != null)
                {
                    list.AddRange(selectedList);
                }
            }
            return list;
        }

        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery voicemail--------");
            // The Merge and Clone branches leave the counters and result collections untouched and
            // always reach the final return true.
            if (this._recoveryFormat == RecoveryFormat.Merge)
            {
                LogMessager.WriteInfo("StartMergeData method=> Merge voicemail.");
                VoicemailRecoverDetail voicemailRecoverDetail = new VoicemailRecoverDetail((VoiceMailDataDAL)this.RecoverDataDal);
                voicemailRecoverDetail.StartMergeData();
            }
            else if (this._recoveryFormat == RecoveryFormat.Clone)
            {
                VoicemailRecoverDetail voicemailRecoverDetail = new VoicemailRecoverDetail((VoiceMailDataDAL)this.RecoverDataDal);
                LogMessager.WriteInfo("StartMergeData method=> Clone voicemail.");
                voicemailRecoverDetail.StartCloneData();
            }
            else
            {
                RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
                List<VoiceMailModel> recoverVoiceMailData = this.GetRecoverVoiceMailData();
                // Having nothing to copy counts as a failed recovery, and it is reported before
                // any counter changes.
                if (recoverVoiceMailData == null || recoverVoiceMailData.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery voicemail data is null.");
                    return false;
                }
                this.CurrCount = 0.0;
                // TotalCount must be set before the loop because FailureCount is derived from it
                // at the end.
                this.TotalCount = recoverVoiceMailData.Count;
                if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.VoiceMail))
                {
                    return false;
                }
                for (int i = 0; i < recoverVoiceMailData.Count; i++)
                {
                    VoiceMailModel voiceMailModel = recoverVoiceMailData[i];
                    string fileName = Tools.CorrectFileName(voiceMailModel.FileName);
                    string baseName = Tools.TryGetFileNameWithoutExtension(fileName, true);
                    // The base name labels both the skip entry and the saved file. When no name
                    // can be taken from FileName, the row id is used instead: RowId 42 gives "42".
                    if (string.IsNullOrEmpty(baseName))
                    {
                        baseName = voiceMailModel.RowId.ToString();
                    }
                    // Once IsSkip is set, each item is only recorded as skipped and progress does
                    // not advance.
                    if (this.IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(baseName);
                    }
                    else
                    {
                        string fileExtension = Tools.TryGetExtension(fileName);
                        string savePath = recoveryCaches.CommonSaveFilePath(baseName, fileExtension, true);
                        int copyResult = Tools.TryCopyFile(voiceMailModel.BackupPath, savePath);
                        // TryCopyFile returns 0 on success, and any other code counts as a
                        // failure.
                        if (copyResult != 0)
                        {
                            // On a full disk, the current item and every later item are recorded
                            // as failed with the no-space reason and the loop stops. IsSkip stays
                            // set on this instance.
                            if (copyResult == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                            {
                                this.IsSkip = true;
                                this.OnDiskSpaceException();
                                for (int j = i; j < recoverVoiceMailData.Count<VoiceMailModel>(); j++)
                                {
                                    ResultDataManager.getInstence().AddFailedToCollection(recoverVoiceMailData[j].Sender, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                                }
                                break;
                            }
                            // Any other copy error fails only this item, and the loop goes on to
                            // the next one.
                            ResultDataManager.getInstence().AddFailedToCollection(voiceMailModel.Sender);
                        }
                        else
                        {
                            this.SuccessCount++;
                        }
                        // Progress counts every attempted item, whether or not it succeeded.
                        this.CurrCount += 1.0;
                        this.OnRecoveryCountProgress();
                    }
                }
                // Every item that was not copied counts as a failure, including skipped ones and
                // those after a full disk. For example, 10 items with 7 copied give a FailureCount
                // of 3.
                this.FailureCount = Convert.ToInt32(this.TotalCount) - this.SuccessCount;
            }
            LogMessager.WriteInfo("-------Recovery voicemail end--------");
            return true;
        }

        /// <summary>
        /// Follows the same branches and counters as StartRecoveryData, but works over the given
        /// list. It names files after the contact, pauses through CheckSuspendThread, and sets the
        /// creation time of each file it copies.
        /// </summary>
        public bool StartRecoveryDataToPC(List<VoiceMailModel> VoiceMailList)
        {
            LogMessager.WriteInfo("-------Start Recovery voicemail--------");
            if (this._recoveryFormat == RecoveryFormat.Merge)
            {
                LogMessager.WriteInfo("StartMergeData method=> Merge voicemail.");
                VoicemailRecoverDetail voicemailRecoverDetail = new VoicemailRecoverDetail((VoiceMailDataDAL)this.RecoverDataDal);
                voicemailRecoverDetail.StartMergeData();
            }
            else if (this._recoveryFormat == RecoveryFormat.Clone)
            {
                VoicemailRecoverDetail voicemailRecoverDetail = new VoicemailRecoverDetail((VoiceMailDataDAL)this.RecoverDataDal);
                LogMessager.WriteInfo("StartMergeData method=> Clone voicemail.");
                voicemailRecoverDetail.StartCloneData();
            }
            else
            {
                RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
                if (VoiceMailList == null || VoiceMailList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery voicemail data is null.");
                    return false;
                }
                this.CurrCount = 0.0;
                this.TotalCount = VoiceMailList.Count;
                if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.VoiceMail))
                {
                    return false;
                }
                for (int i = 0; i < VoiceMailList.Count; i++)
                {
                    VoiceMailModel voiceMailModel = VoiceMailList[i];
                    // MatchedName "Office" with Sender "12345" gives "Office(12345)". With no
                    // MatchedName, the Sender alone is used, and "Unknown" is used when that is
                    // empty too.
                    string contactName = string.IsNullOrEmpty(voiceMailModel.MatchedName) ? voiceMailModel.Sender : (voiceMailModel.MatchedName + "(" + voiceMailModel.Sender + ")");
                    if (string.IsNullOrEmpty(contactName))
                    {
                        contactName = "Unknown";
                    }
                    if (this.IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(contactName);
                    }
                    else
                    {
                        this.CheckSuspendThread();
                        // The extension is fixed as .amr, whatever the name of the backup file.
                        string fileExtension = ".amr";
                        string savePath = recoveryCaches.CommonSaveFilePath(contactName, fileExtension, true);
                        int copyResult = Tools.TryCopyFile(voiceMailModel.BackupPath, savePath);
                        if (copyResult != 0)
                        {
                            if (copyResult == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                            {
                                this.IsSkip = true;
                                this.OnDiskSpaceException();
                                for (int j = i; j < VoiceMailList.Count<VoiceMailModel>(); j++)
                                {
                                    ResultDataManager.getInstence().AddFailedToCollection(VoiceMailList[j].Sender, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                                }
                                break;
                            }
                            ResultDataManager.getInstence().AddFailedToCollection(voiceMailModel.Sender);
                        }
                        else
                        {
                            FileInfo fileInfo = new FileInfo(savePath);
                            // Date is read as a timestamp counted from 1970 and applied only after
                            // a successful copy. OnGetFilePathEvent then reports the saved path.
                            fileInfo.CreationTime = CommonTool.GetDateTimeFromTimeStamp1970(VoiceMailList[i].Date);
                            this.OnGetFilePathEvent(savePath);
                            this.SuccessCount++;
                        }
                        this.CurrCount += 1.0;
                        this.OnRecoveryCountProgress();
                    }
                }
                this.FailureCount = Convert.ToInt32(this.TotalCount) - this.SuccessCount;
            }
            LogMessager.WriteInfo("-------Recovery voicemail end--------");
            return true;
        }

        public override void CleanCachesData()
        {
        }
    }
}
