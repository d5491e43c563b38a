/*
 * Recovers voice memos in one of three ways, chosen by the RecoveryFormat given at construction.
 * Merge and Clone hand the voice-memo data access object to VoicememosRecoverDetail, while any
 * other format copies each memo's backup file into an export folder on the PC. The copy path fills
 * the base class counters CurrCount, TotalCount, SuccessCount and FailureCount, and raises a
 * progress callback after each handled item. A copy that fails for lack of PC disk space sets
 * IsSkip, records that memo and every later one as failed, and stops the loop. StartRecoveryData
 * works on the memos marked IsSelected, and StartRecoveryDataToPC works on a list the caller
 * passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceRecoverDLL.Utility;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using SqliteDAO.Model;
using SqliteDAO.DeviceData;

namespace DeviceRecoverDLL.RecoveryDevice.Voicemail
{
    /// <summary>
    /// Every method here casts the base RecoverDataDal to VoiceMemoDataDAL.
    /// </summary>
    public class VoicememosRecover : RecoverBase
    {
        /// <summary>
        /// Set once in the constructor and read at the start of both recovery methods; values other
        /// than Merge and Clone fall through to the file-copy branch.
        /// </summary>
        private RecoveryFormat _recoveryFormat;

        public VoicememosRecover(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }

        /// <summary> 获取所有要导出的数据集合 </summary>
        private List<VoiceMemoModel> GetRecoverVoiceMailData()
        {
            // Returns null rather than an empty list when there is no data access object; the
            // caller treats null and empty alike.
            if (RecoverDataDal != null)
            {
                List<VoiceMemoModel> list = new List<VoiceMemoModel>();
                VoiceMemoDataDAL voiceMailDationDataDal = RecoverDataDal as VoiceMemoDataDAL;
                if (voiceMailDationDataDal.VoiceMemoItemList != null)
                {
                    // Only memos marked IsSelected are exported; with none selected the result is
                    // an empty list, not null.
                    List<VoiceMemoModel> selectedList = voiceMailDationDataDal.VoiceMemoItemList.FindAll(n => { return n.IsSelected; });
                    if (selectedList != null)
                    {
                        list.AddRange(selectedList);
                    }
                }
                return list;
            }
            LogMessager.WriteInfo("VoiceMailDataDAL is null.");
            return null;
        }

        /// <summary> Start recovery data. </summary>
        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery voicemail--------");
            // For Merge and Clone the method returns true without checking what the detail class
            // did and without touching the counters.
            if (_recoveryFormat == RecoveryFormat.Merge)
            {
                LogMessager.WriteInfo("StartMergeData method=> Merge voicemail.");
                VoicememosRecoverDetail recover = new VoicememosRecoverDetail(RecoverDataDal as VoiceMemoDataDAL);
                recover.StartMergeData();
            }
            else if (_recoveryFormat == RecoveryFormat.Clone)
            {
                var recover = new VoicememosRecoverDetail(RecoverDataDal as VoiceMemoDataDAL);
                LogMessager.WriteInfo("StartMergeData method=> Clone voicemail.");
                recover.StartCloneData();
            }
            else
            {
                RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
                List<VoiceMemoModel> voiceMailList = GetRecoverVoiceMailData();
                // An empty selection returns false before any counter is set or any export folder
                // is created.
                if (voiceMailList == null || voiceMailList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery voicemail data is null.");
                    return false;
                }
                CurrCount = 0;
                TotalCount = voiceMailList.Count;

                // The export folder is created before the loop; if that fails nothing is copied,
                // yet TotalCount keeps the count already set.
                if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.VoiceMail))
                {
                    return false;
                }

                for (int i = 0; i < voiceMailList.Count; i++)
                {
                    VoiceMemoModel curVoiceMailModel = voiceMailList[i];
                    // The corrected FileName is split: its stem becomes the saved name and its
                    // extension is reused, with the model's Name as the fallback when the stem is
                    // empty.
                    string fileName = Tools.CorrectFileName(curVoiceMailModel.FileName);
                    string name = Tools.TryGetFileNameWithoutExtension(fileName, true);
                    if (string.IsNullOrEmpty(name))
                    {
                        name = curVoiceMailModel.Name;
                    }
                    // Once IsSkip is set, each remaining memo is only recorded as skipped by name,
                    // and no copy is attempted.
                    if (IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(name);
                        continue;
                    }
                    string extension = Tools.TryGetExtension(fileName);
                    string saveFilePath = recoveryCaches.CommonSaveFilePath(name, extension, true);
                    // TryCopyFile returns 0 on success; any other code counts as a failure for
                    // this memo.
                    int ret = Tools.TryCopyFile(curVoiceMailModel.BackupPath, saveFilePath);
                    if (ret != 0)
                    {
                        // When the disk is out of space, the current memo and all memos after it
                        // are recorded as failed with the no-space reason, and the loop ends
                        // without advancing CurrCount for them.
                        if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                        {
                            IsSkip = true;
                            OnDiskSpaceException();
                            for (int j = i; j < voiceMailList.Count(); j++)
                            {
                                ResultDataManager.getInstence().AddFailedToCollection(voiceMailList[j].Name, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                            }
                            break;
                        }
                        else
                            ResultDataManager.getInstence().AddFailedToCollection(curVoiceMailModel.Name);
                    }
                    else
                        SuccessCount++;
                    CurrCount++;
                    OnRecoveryCountProgress();
                }
                // Failures are derived, not counted: for example, a TotalCount of 10 with 6 copies
                // gives a FailureCount of 4, which includes memos dropped after a disk-space stop.
                FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            }
            LogMessager.WriteInfo("-------Recovery voicemail end--------");
            return true;
        }
        /// <summary> Start recovery voicemail from the given list to PC </summary>
        public bool StartRecoveryDataToPC(List<VoiceMemoModel> VoiceMailList)
        {
            LogMessager.WriteInfo("-------Start Recovery voicemail--------");

            if (_recoveryFormat == RecoveryFormat.Merge)
            {
                LogMessager.WriteInfo("StartMergeData method=> Merge voicemail.");
                VoicememosRecoverDetail recover = new VoicememosRecoverDetail(RecoverDataDal as VoiceMemoDataDAL);
                recover.StartMergeData();
            }
            else if (_recoveryFormat == RecoveryFormat.Clone)
            {
                var recover = new VoicememosRecoverDetail(RecoverDataDal as VoiceMemoDataDAL);
                LogMessager.WriteInfo("StartMergeData method=> Clone voicemail.");
                recover.StartCloneData();
            }
            else
            {
                RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
                if (VoiceMailList == null || VoiceMailList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery voicemail data is null.");
                    return false;
                }
                CurrCount = 0;
                TotalCount = VoiceMailList.Count;

                if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.VoiceMail))
                {
                    return false;
                }

                for (int i = 0; i < VoiceMailList.Count; i++)
                {
                    VoiceMemoModel curVoiceMailModel = VoiceMailList[i];
                    // The saved name comes from the model's Name, or Unknown when that is empty,
                    // and the extension is always .m4a whatever the backup file's own name is.
                    string name = curVoiceMailModel.Name;
                    if (string.IsNullOrEmpty(name))
                    {
                        name = "Unknown";
                    }
                    if (IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(name);
                        continue;
                    }
                    // Called before each copy and after the skip check, so skipped memos never
                    // reach it.
                    CheckSuspendThread();
                    string extension = ".m4a";
                    string saveFilePath = recoveryCaches.CommonSaveFilePath(name, extension, true);
                    int ret = Tools.TryCopyFile(curVoiceMailModel.BackupPath, saveFilePath);
                    if (ret != 0)
                    {
                        if (ret == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                        {
                            IsSkip = true;
                            OnDiskSpaceException();
                            for (int j = i; j < VoiceMailList.Count(); j++)
                            {
                                ResultDataManager.getInstence().AddFailedToCollection(VoiceMailList[j].Name, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                            }
                            break;
                        }
                        else
                            ResultDataManager.getInstence().AddFailedToCollection(curVoiceMailModel.Name);
                    }
                    else
                    {
                        // Each successfully written path is reported through OnGetFilePathEvent
                        // before the success count rises.
                        OnGetFilePathEvent(saveFilePath);
                        SuccessCount++;
                    }
                    CurrCount++;
                    OnRecoveryCountProgress();
                }
                // As in StartRecoveryData, memos recorded as failed after a disk-space stop count
                // toward this difference.
                FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            }
            LogMessager.WriteInfo("-------Recovery voicemail end--------");
            return true;
        }

        /// <summary>
        /// Has no body; the only field is the format value, so nothing is released here.
        /// </summary>
        public override void CleanCachesData()
        {
        }

        public bool StartRecoverDeleteData(List<VoiceMemoModel> voiceMemos)
        {
            // Builds a new VoicememosRecoverDetail over the same data access object and returns
            // whatever StartInsertData reports for the given memos; the format field plays no part
            // here.
            VoicememosRecoverDetail voicememo = new VoicememosRecoverDetail(RecoverDataDal as VoiceMemoDataDAL);
            return voicememo.StartInsertData(voiceMemos);
        }
    }
}
