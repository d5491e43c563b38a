/*
 * Recovers the selected notes either by handing the note database to NoteRecoverDetail for merge
 * or clone, or by exporting each note to its own HTML, CSV or text file and then copying the
 * notes' attachments out of the backup. Export first narrows the selection in GetRecoverNoteData,
 * dropping locked notes when asked and capping unregistered local-backup runs at the free item
 * count. It then writes one file per note while updating the shared progress, success and failure
 * counters. Both export loops stop on a full disk and record every remaining item as failed.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;

using SqliteDAO.Model;
using ToolsHelper.SysLog;
using SqliteDAO.DeviceData;
using DeviceRecoverDLL.Utility;
using ToolsHelper.ResultData;

namespace DeviceRecoverDLL.RecoveryDevice.Notes
{
    /// <summary>
    /// Recovery notes.
    /// </summary>
    public class NoteRecover : RecoverBase
    {
        /// <summary>
        /// Selects merge, clone, or one of the three export formats.
        /// </summary>
        private RecoveryFormat _recoveryFormat;
        /// <summary>
        /// When true, locked notes are removed from the selection and recorded as skipped; the
        /// first constructor leaves it false.
        /// </summary>
        bool _isSkipLocked;

        #region Constructed functions.
        /// <summary>
        /// Constructed function.
        /// </summary>
        /// <param name="abstractData"></param>
        public NoteRecover(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// Constructed
        /// </summary>
        /// <param name="abstractData"></param>
        public NoteRecover(AbstractData abstractData, RecoveryFormat recoveryFormat, bool isSkipLocked)
            : base(abstractData)
        {
            _isSkipLocked = isSkipLocked;
            _recoveryFormat = recoveryFormat;
        }
        #endregion End for constructed functions.

        /// <summary>
        /// Get will recovery model collection.
        /// </summary>
        /// <returns></returns>
        private List<NoteModel> GetRecoverNoteData()
        {
            // Returns null when there is no DAL or nothing is left to export, and an empty list
            // when the DAL has no note list; the caller treats both as nothing to do.
            if (this.RecoverDataDal == null)
            {
                LogMessager.WriteInfo("NoteDataDAL is null.");
                return null;
            }

            List<NoteModel> noteItemList = new List<NoteModel>();
            NoteDataDAL dal = (NoteDataDAL)RecoverDataDal;
            if (dal.NoteItemList != null)
            {
                RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
                List<NoteModel> noteData = dal.NoteItemList.FindAll(p => p.IsSelected == true);
                if (noteData != null && _isSkipLocked)
                {
                    // Locked notes are removed and recorded as skipped before the free limit
                    // below, so that limit counts only notes that will be exported.
                    noteData.RemoveAll(p =>
                    {
                        if (p.IsLocked)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(p.Title);
                            return p.IsLocked;
                        }
                        return false;
                    });
                }

                if (noteData == null || noteData.Count == 0)
                {
                    return null;
                }
                // Unregistered local-backup exports keep only the first FreeItem notes in list
                // order; with FreeItem 20 and 35 notes, only notes 0 to 19 are exported and the
                // rest are not counted anywhere.
                if (!IsiCloudBackup && !ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && noteData.Count > recoveryCaches.FreeItem)
                {
                    noteData = noteData.GetRange(0, recoveryCaches.FreeItem);
                }
                if (noteData != null)
                {
                    noteItemList.AddRange(noteData);
                }
            }

            return noteItemList;
        }

        /// <summary>
        /// Start recovery notes.
        /// </summary>
        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery note--------");
            // Merge and clone use no selection or counters, and the method returns true after
            // either call.
            if (_recoveryFormat == RecoveryFormat.Merge)
            {
                LogMessager.WriteInfo("StartCopyData method=> Merge note.");
                NoteRecoverDetail recovery = new NoteRecoverDetail((NoteDataDAL)RecoverDataDal);
                recovery.StartMergeData();
            }
            else if (_recoveryFormat == RecoveryFormat.Clone)
            {
                NoteRecoverDetail recovery = new NoteRecoverDetail((NoteDataDAL)RecoverDataDal);
                LogMessager.WriteInfo("StartCopyData method=> Clone note.");
                recovery.StartCloneData();
            }
            else // Backup
            {
                RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
                // Export stops with false if the note export folder cannot be created.
                if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.Note))
                {
                    return false;
                }

                List<NoteModel> noteList = GetRecoverNoteData();
                if (noteList == null || noteList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery note data is null.");
                    return false;
                }

                // TotalCount is the filtered count, so FailureCount is later measured against it.
                CurrCount = 0d;
                TotalCount = noteList.Count;

                string fileFormat = "";
                DetailBaseRecovery rocoveryDetail = null;
                // The extension and formatter are picked together; the formatter supplies both the
                // file name and the content.
                switch (_recoveryFormat)
                {
                    case RecoveryFormat.HTML:
                        fileFormat = ".html";
                        rocoveryDetail = new NoteHTMLRecovery();
                        break;
                    case RecoveryFormat.CSV:
                        fileFormat = ".csv";
                        rocoveryDetail = new NoteCVSRecovery();
                        break;
                    case RecoveryFormat.TEXT:
                        fileFormat = ".txt";
                        rocoveryDetail = new NoteTXTRecovery();
                        break;
                }
                rocoveryDetail.Culture = Culture;
                for (int i = 0; i < noteList.Count; i++)
                {
                    NoteModel note = noteList[i];
                    // Once skipping is on, each remaining note is recorded as skipped instead of
                    // written.
                    if (IsSkip)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(note.Title);
                        continue ;
                    }
                    CheckSuspendThread();
                    string noteFileName = rocoveryDetail.GetFileName(note);
                    // A note whose formatter gives no file name is saved under Unkonw.
                    if (string.IsNullOrEmpty(noteFileName))
                    {
                        noteFileName = "Unkonw";
                    }
                    // Progress advances before the save, so a note whose path or content fails
                    // still counts toward CurrCount.
                    CurrCount++;
                    OnRecoveryCountProgress();
                    string savePath = recoveryCaches.CommonSaveFilePath(noteFileName, fileFormat, true);
                    // Path and content failures are only logged, not added to the failed
                    // collection, yet they still count in FailureCount through the final
                    // subtraction.
                    if (string.IsNullOrEmpty(savePath))
                    {
                        LogMessager.WriteInfo("Create file path is failed.");
                        continue;
                    }

                    List<string> dataList = rocoveryDetail.CreateDataContent(note);
                    if (dataList == null)
                    {
                        LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                        continue;
                    }

                    int operationCode = RecoveryHelp.CommonSaveDataToFile(savePath, dataList);
                    if (operationCode != 0)
                    {
                        // A -39 result sets IsSkip, raises the disk-space event and records this
                        // note and all later ones as failed. With 5 notes failing at index 2,
                        // notes 2 to 4 are failed, SuccessCount stays 2 and FailureCount becomes
                        // 3.
                        if (operationCode == -39)
                        {
                            IsSkip = true;
                            OnDiskSpaceException();
                            for (int j = i; j < noteList.Count; j++)
                            {
                                ResultDataManager.getInstence().AddFailedToCollection(noteList[j].Title,
                                    "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                            }
                            break;
                        }
                        else
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(note.Title);
                            LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                        }
                    }
                    else
                    {
                        SuccessCount += 1;
                    }
                    // The content list is dropped after each note, so only one note's lines are
                    // held at a time.
                    dataList.Clear(); dataList = null;
                }

                FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;

                // Copy Attachment
                if (!IsSkip && _recoveryFormat != RecoveryFormat.Clone)
                {
                    // Attachments are copied only when the note export ran to the end without
                    // skipping.
                    RecoveryNoteAttachment(noteList);
                }

            }
            LogMessager.WriteInfo("-------Recovery note end--------");
            return true;
        }

        /// <summary>
        /// Recovery note attachments in backup
        /// </summary>
        /// <param name="noteList"></param>
        private void RecoveryNoteAttachment(List<NoteModel> noteList)
        {
            List<NoteAttachment> noteAttachmentList = null;
            if (noteList != null && noteList.Count > 0)
            {
                noteAttachmentList = new List<NoteAttachment>();
                // Attachments from all exported notes are gathered into one list and copied in a
                // single pass.
                foreach (NoteModel noteModel in noteList)
                {
                    List<NoteAttachment> noteAttaList = noteModel.AttachmentList;
                    if (noteAttaList != null && noteAttaList.Count > 0)
                    {
                        foreach (NoteAttachment att in noteAttaList)
                        {
                            noteAttachmentList.Add(att);
                        }
                    }
                }
            }

            if (noteAttachmentList != null && noteAttachmentList.Count > 0)
            {
                // Passing true asks CreateNoteAttachExportPath for the folder inside the note
                // export.
                StartRecoveryAttachment(noteAttachmentList, true);
            }
        }

        /// <summary>
        /// Recovery note attachments.
        /// </summary>
        /// <param name="noteAttachList"></param>
        /// <param name="isInNote">Is in the note folder</param>
        /// <returns></returns>
        public bool StartRecoveryAttachment(List<NoteAttachment> noteAttachList, bool isInNote)
        {
            // Returns false only when there is nothing to copy or the attachment folder cannot be
            // created; individual copy failures still end in true.
            if (noteAttachList == null || noteAttachList.Count == 0)
            {
                return false;
            }
            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            if (!recoveryCaches.CreateNoteAttachExportPath(RecoveryDataEnum.NoteAttach, isInNote))
            {
                return false;
            }
            for (int i = 0; i < noteAttachList.Count; i++)
            {
                NoteAttachment noteAttach = noteAttachList[i];
                if (IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(noteAttach.FileName);
                    continue ;
                }
                CheckSuspendThread();
                // The saved name is the corrected base name, falling back to the whole corrected
                // name, plus the extension read from the original file name.
                string fileName = ToolsHelper.Tool.Tools.CorrectFileName(noteAttach.FileName);
                string uncFileName = ToolsHelper.Tool.Tools.TryGetFileNameWithoutExtension(fileName, true);
                if (string.IsNullOrEmpty(uncFileName)) { uncFileName = fileName; }
                string fileExtension = ToolsHelper.Tool.Tools.TryGetExtension(noteAttach.FileName);

                string extPath = recoveryCaches.CommonSaveFilePath(uncFileName,  fileExtension, true);
                // Copies from the attachment's path in the backup to the new export path; a
                // non-zero code means the copy failed.
                int operationCode = ToolsHelper.Tool.Tools.TryCopyFile(noteAttach.BackupPath, extPath);
                if (operationCode != 0)
                {
                    // Running out of PC disk space stops the loop as in the note export: IsSkip is
                    // set and this attachment and all later ones are recorded as failed.
                    if (operationCode == (int)ToolsHelper.Model.RetCode.Ex_Op_NoSpace_PC)
                    {
                        IsSkip = true;
                        OnDiskSpaceException();
                        for (int j = i; j < noteAttachList.Count; j++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(noteAttachList[j].FileName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                        break;
                    }
                    else
                    {
                        // Any other copy failure marks just this attachment, and the loop
                        // continues.
                        ResultDataManager.getInstence().AddFailedToCollection(noteAttach.FileName);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Clean caches data.
        /// </summary>
        public override void CleanCachesData()
        {
        }
    }
}
