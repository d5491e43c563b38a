/*
 * Exports the selected call records as files, or writes them into a backup, depending on the
 * RecoveryFormat given at construction. Merge and Clone pass the call history data access object
 * to CallRecoverDetail, which works on the backup databases. HTML and TEXT first prepare the
 * export folder, then group the records by Name and write one file per group. StartRecoveryData
 * takes the records marked IsSelected and StartRecoveryDataToPC takes a list from the caller, and
 * both use the same dispatch. While writing, the exporters update the inherited CurrCount,
 * SuccessCount and FailureCount counters, report progress and respond to IsSkip and suspension.
 * They also record skipped or failed names in ResultDataManager.
 */
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsHelper.SysLog;
using DeviceRecoverDLL.Utility;
using SqliteDAO.Utility;
using ToolsHelper.Tool;
using DeviceRecoverDLL.Interface;
using ToolsHelper.ResultData;

namespace DeviceRecoverDLL.RecoveryDevice.CallHistory
{
    public class CallHistoryRecover : RecoverBase
    {
        /// <summary>
        /// Chosen output. Merge and Clone write into backups and HTML and TEXT write files. Any
        /// other value passes the export folder and record checks, matches no case in the switch
        /// and leaves the result false.
        /// </summary>
        private RecoveryFormat _recoveryFormat;
        public CallHistoryRecover(AbstractData abstractData, RecoveryFormat recoveryFormat) : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// Returns true when the chosen branch reports success. For Merge and Clone the result is
        /// whatever CallRecoverDetail returns. For file export, the export path must be created and
        /// at least one record must be selected; otherwise false is returned before any counter
        /// changes.
        /// </summary>
        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery callhistory--------");
            bool isRecoverySuccess = false;
            if (_recoveryFormat == RecoveryFormat.Merge)
            {
                LogMessager.WriteInfo("StartMergeData method=> Merge callhistory.");
                // RecoverDataDal is cast with as, so a data object of another type reaches
                // CallRecoverDetail as null, and StartMergeData then logs and returns false.
                CallRecoverDetail recoverDetail = new CallRecoverDetail(RecoverDataDal as CallHistoryDataDAL);
                isRecoverySuccess = recoverDetail.StartMergeData();

            }
            else if (_recoveryFormat == RecoveryFormat.Clone)
            {
                CallRecoverDetail recoverDetail = new CallRecoverDetail(RecoverDataDal as CallHistoryDataDAL);
                LogMessager.WriteInfo("StartMergeData method=> Clone callhistory.");
                isRecoverySuccess = recoverDetail.StartCloneData();
            }
            else
            {
                // The export folder for call data must exist before the cache is asked for any
                // file path; if it cannot be created, the run ends with false.
                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.Call))
                {
                    return false;
                }

                // Only records whose IsSelected flag is set are exported.
                List<CallHistoryModel> callHistoryList = GetRecoverCallHistoryData();

                if (callHistoryList == null || callHistoryList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery CallHistory data is null.");
                    return false;
                }
                // Both exporters return true once they run; the outcome of each record shows only
                // in the counters and in the ResultDataManager collections.
                switch (_recoveryFormat)
                {
                    case RecoveryFormat.HTML:
                        isRecoverySuccess = CreateHtmlMethod(callHistoryList);
                        break;
                    case RecoveryFormat.TEXT:
                        isRecoverySuccess = CreateTxtMethod(callHistoryList);
                        break;
                }
            }
            LogMessager.WriteInfo("-------Recovery CallHistory End--------");
            return isRecoverySuccess;

        }
        /// <summary>
        /// Same dispatch as StartRecoveryData, but the export branch uses the given list as it is,
        /// without the IsSelected filter. Merge and Clone ignore the list and work from the data
        /// access object.
        /// </summary>
        public bool StartRecoveryDataToPC(List<CallHistoryModel> callHistoryList)
        {
            LogMessager.WriteInfo("-------Start Recovery callhistory--------");
            bool isResult = false;
            if (_recoveryFormat == RecoveryFormat.Merge)
            {
                LogMessager.WriteInfo("StartMergeData method=> Merge callhistory.");
                CallRecoverDetail recoverDetail = new CallRecoverDetail(RecoverDataDal as CallHistoryDataDAL);
                isResult = recoverDetail.StartMergeData();
            }
            else if (_recoveryFormat == RecoveryFormat.Clone)
            {
                CallRecoverDetail recoverDetail = new CallRecoverDetail(RecoverDataDal as CallHistoryDataDAL);
                LogMessager.WriteInfo("StartMergeData method=> Clone callhistory.");
                isResult = recoverDetail.StartCloneData();
            }
            else
            {
                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.Call))
                {
                    return false;
                }

                if (callHistoryList == null || callHistoryList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery CallHistory data is null.");
                    return false;
                }
                switch (_recoveryFormat)
                {
                    case RecoveryFormat.HTML:
                        isResult = CreateHtmlMethod(callHistoryList);
                        break;
                    case RecoveryFormat.TEXT:
                        isResult = CreateTxtMethod(callHistoryList);
                        break;
                }
            }
            LogMessager.WriteInfo("-------Recovery CallHistory End--------");
            return isResult;
        }
        /// <summary>
        /// Collects the selected records from CallHistoryDataDAL.CallHistoryList into a new list.
        /// Returns null only when no data access object is set. A missing CallHistoryList gives an
        /// empty list, which the caller also treats as nothing to recover.
        /// </summary>
        private List<CallHistoryModel> GetRecoverCallHistoryData()
        {
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDal is null.");
                return null;
            }
            List<CallHistoryModel> recoverDataList = new List<CallHistoryModel>();
            CallHistoryDataDAL callHistoryDataDal = RecoverDataDal as CallHistoryDataDAL;
            if (callHistoryDataDal.CallHistoryList != null)
            {
                List<CallHistoryModel> list = callHistoryDataDal.CallHistoryList.FindAll(n => n.IsSelected);
                if (list != null)
                {
                    recoverDataList.AddRange(list);
                }
            }
            return recoverDataList;
        }
        /// <summary>
        /// Writes one HTML file per distinct Name, each holding a table with one row per call.
        /// Example: five records named A, A, B, C, C make three groups and TotalCount 5. If no file
        /// path can be made for B, that group is passed over without counting, so SuccessCount ends
        /// at 4 and FailureCount at 1.
        /// </summary>
        private bool CreateHtmlMethod(List<CallHistoryModel> callHistoryList)
        {
            CallHistoryHTMLRecovery history = new CallHistoryHTMLRecovery() { DataCount = callHistoryList.Count };
            CurrCount = 0;
            TotalCount = callHistoryList.Count;
            // GroupBy keeps the order in which each Name first appears. The loop index i is reused
            // below to mark every remaining group when the run stops early.
            List<IGrouping<string, CallHistoryModel>> callhistoryNewList = callHistoryList.GroupBy(c => c.Name).ToList();
            List<string> allHtmlList = new List<string>();
            // The head lines are built once and added to every file's content, so they are cleared
            // only after the loop.
            List<string> headHtmlList = history.GenerateHeadHtml();
            RecoveryCaches caches = RecoveryCaches.CreateInstence();
            for (int i = 0; i < callhistoryNewList.Count; i++)
            {
                var item = callhistoryNewList[i];
                // A skip requested between groups marks this record and every later record as
                // skipped, then ends the loop without writing any more files.
                if (this.IsSkip)
                {
                    for (int j = i; j < callhistoryNewList.Count; j++)
                    {
                        foreach (var callRecord in callhistoryNewList[j])
                        {
                            ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(callRecord.Name);
                        }
                    }
                    break;
                }
                // Waits here while the task is paused, before a path is created for the group.
                this.CheckSuspendThread();
                // The group key, the Name shared by all records in the group, is passed as the
                // name for the new file path.
                string filePath = caches.CommonSaveFilePath(item.Key, ".html", true);
                if (string.IsNullOrEmpty(filePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                List<string> bodyHtmlList = history.GenerateBodyHtml(item.Key);
                //创建表格体信息
                List<string> contentHtmlList = new List<string>();
                foreach (var callData in item)
                {
                    // A skip inside a group stops adding rows. The check after this loop then
                    // reports the whole group as failed instead of saving a partial file.
                    if (this.IsSkip)
                    {
                        break;
                    }
                    string content = history.CreateCallContentHtml(callData);
                    contentHtmlList.Add(content);
                    // Each row advances the progress counter and is counted as a success before
                    // the file save is attempted.
                    this.CurrCount++;
                    this.OnRecoveryCountProgress();
                    this.SuccessCount++;
                }
                //添加表格
                List<string> tableContext = history.GenerateHtmlTable(contentHtmlList);
                List<string> endHtmlList = history.GenerateEndHtml();
                // allHtmlList is shared across groups and is emptied only after a save attempt, so
                // each saved file gets just its own group's lines.
                allHtmlList.AddRange(headHtmlList);
                allHtmlList.AddRange(bodyHtmlList);
                allHtmlList.AddRange(tableContext);
                allHtmlList.AddRange(endHtmlList);
                //如果中止就不保存文件
                if (this.IsSkip)
                {
                    foreach (var itemsms in item)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(itemsms.Name);
                    }
                }
                else
                {
                    // A nonzero return marks the group's records as failed. A return of -39 also
                    // raises OnDiskSpaceException, marks this group and every later group as
                    // failed with a dedicated reason, and stops the loop.
                    int ret = RecoveryHelp.CommonSaveDataToFile(filePath, allHtmlList);
                    if (ret != 0)
                    {
                        if (ret == -39)
                        {
                            this.OnDiskSpaceException();
                            for (int j = i; j < callhistoryNewList.Count; j++)
                            {
                                foreach (var callRecord in callhistoryNewList[j])
                                {
                                    ResultDataManager.getInstence().AddFailedToCollection(callRecord.Name, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                                }
                            }

                            break;
                        }
                        foreach (var itemsms in item)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(itemsms.Name);
                        }
                        LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                    }
                    ClearListData(bodyHtmlList);
                    ClearListData(tableContext);
                    ClearListData(endHtmlList);
                    ClearListData(allHtmlList);

                }
            }
            // Any record not counted as a success, such as one in a group without a file path, is
            // counted as a failure.
            FailureCount = (int)TotalCount - SuccessCount;
            ClearListData(headHtmlList);

            return true;
        }
        /// <summary>
        /// Text counterpart of CreateHtmlMethod, with the same grouping, skip, pause and failure
        /// handling. Each record adds the full block built by
        /// CallHistoryTXTRecovery.CreateDataContent, so the title and column header repeat once per
        /// call inside a file.
        /// </summary>
        private bool CreateTxtMethod(List<CallHistoryModel> callHistoryList)
        {
            CallHistoryTXTRecovery history = new CallHistoryTXTRecovery() { DataCount = callHistoryList.Count };
            CurrCount = 0;
            TotalCount = callHistoryList.Count;
            List<IGrouping<string, CallHistoryModel>> callhistoryNewList = callHistoryList.GroupBy(c => c.Name).ToList();
            List<string> dataContext = null;
            RecoveryCaches caches = RecoveryCaches.CreateInstence();
            for (int i = 0; i < callhistoryNewList.Count; i++)
            {
                var item = callhistoryNewList[i];
                if (this.IsSkip)
                {
                    for (int j = i; j < callhistoryNewList.Count; j++)
                    {
                        foreach (var callRecord in callhistoryNewList[j])
                        {
                            ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(callRecord.Name);
                        }
                    }
                    break;
                }
                this.CheckSuspendThread();
                string filePath = caches.CommonSaveFilePath(item.Key, ".txt", true);
                if (string.IsNullOrEmpty(filePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                // A new list for each group. It is emptied after the save attempt, and also when
                // the group was skipped.
                dataContext = new List<string>();
                foreach (var callData in item)
                {
                    if (this.IsSkip)
                    {
                        break;
                    }
                    dataContext.AddRange(history.CreateDataContent(callData));
                    this.CurrCount++;
                    this.OnRecoveryCountProgress();
                    this.SuccessCount++;
                }
                //如果中止就不保存文件，数据清除
                if (this.IsSkip)
                {
                    foreach (var itemsms in item)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(itemsms.Name);
                    }
                }
                else
                {
                    // Same return codes as the HTML path: nonzero fails the group, and -39 also
                    // fails every remaining group and stops the loop.
                    int ret = RecoveryHelp.CommonSaveDataToFile(filePath, dataContext);
                    if (ret != 0)
                    {
                        if (ret == -39)
                        {
                            this.OnDiskSpaceException();
                            for (int j = i; j < callhistoryNewList.Count; j++)
                            {
                                foreach (var callRecord in callhistoryNewList[j])
                                {
                                    ResultDataManager.getInstence().AddFailedToCollection(callRecord.Name, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                                }
                            }

                            break;
                        }
                        foreach (var itemsms in item)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(itemsms.Name);
                        }
                        LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                    }
                }
                //clear
                ClearListData(dataContext);

            }
            FailureCount = Convert.ToInt32(this.TotalCount) - SuccessCount;


            return true;
        }

        /// <summary>
        /// Empties the list so its lines can be released early; a null list is ignored.
        /// </summary>
        private void ClearListData(List<string> dataList)
        {
            if (dataList != null)
            {
                dataList.Clear();
            }
            dataList = null;
        }


        /// <summary>
        /// Has no work to do for call history.
        /// </summary>
        public override void CleanCachesData()
        {
        }
    }
}
