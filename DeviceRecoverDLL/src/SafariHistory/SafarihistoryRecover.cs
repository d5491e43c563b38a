/*
 * Exports selected Safari history entries either into a device backup, by merge or clone through
 * SafarihistoryRecoverDetail, or into one HTML or CSV file on disk. StartRecoveryData takes the
 * selected entries from the SafariHistoryDataDAL held by RecoverBase, while StartRecoveryDataToPC
 * takes a list from the caller. Both create the export folder, set TotalCount and pass the list to
 * one writer. The writers reuse the bookmark HTML and CSV row builders, step CurrCount and
 * SuccessCount per entry, check the base class's skip and suspend state, and set FailureCount
 * after saving. Entries lost to a skip or a failed save are reported by title to
 * ResultDataManager.
 */
using System;
using System.Collections.Generic;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using ToolsHelper.ResultData;
using DeviceRecoverDLL.Utility;
using DeviceRecoverDLL.RecoveryDevice;
using DeviceRecoverDLL.RecoveryDevice.Bookmarks;

namespace DeviceRecoverDLL.RecoveryDevice.SafariHistory
{
    public class SafarihistoryRecover : RecoverBase
    {
        /// <summary>
        /// recovery data format HTML/CSV
        /// </summary>
        private RecoveryFormat _recoveryFormat;

        /// <summary>
        /// construction method.
        /// </summary>
        /// <param name="abstractData">safari history data access object.</param>
        /// <param name="recoveryFormat">recovery data format.</param>
        public SafarihistoryRecover(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// get recovery data.
        /// </summary>
        private List<SafariHistoryModel> GetRecoversafariHistoryData()
        {
            // Null means no data access object was given; StartRecoveryData treats it like an
            // empty selection and returns false.
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo(
                    "SafariHistoryDataDal is null.");
                return null;
            }
            List<SafariHistoryModel> insertData = new List<SafariHistoryModel>();//the recovery data.
            SafariHistoryDataDAL dataDal = (SafariHistoryDataDAL)RecoverDataDal;

            if (dataDal.SafariHistoryList != null)
            {
                // Only entries flagged IsSelected are exported, in their stored order, with no
                // free-version cap applied.
                List<SafariHistoryModel> list = dataDal.SafariHistoryList.FindAll(n => n.IsSelected);
                if (list != null)
                {
                    insertData.AddRange(list);
                }
            }
            return insertData;
        }

        /// <summary>
        /// start to extract data.
        /// </summary>
        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery safari--------");
            if (_recoveryFormat == RecoveryFormat.Merge)
            {
                LogMessager.WriteInfo(
                    "StartMergeData method=> Merge safari.");
                // Merge and clone write into the backup through the detail class and produce no
                // export file, so no export path is created for them.
                SafarihistoryRecoverDetail mergeService = new SafarihistoryRecoverDetail((SafariHistoryDataDAL)RecoverDataDal);
                mergeService.StartMergeData();
            }
            else if (_recoveryFormat == RecoveryFormat.Clone)
            {
                SafarihistoryRecoverDetail cloneService = new SafarihistoryRecoverDetail((SafariHistoryDataDAL)RecoverDataDal);
                LogMessager.WriteInfo(
                 "StartMergeData method=> Clone safari.");
                 cloneService.StartCloneData();
            }
            else
            {
                // The export folder must exist before a file path is requested; if it cannot be
                // created nothing is read or written and false is returned.
                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.SafariHistory))
                {
                    return false;
                }
                List<SafariHistoryModel> recoverData = GetRecoversafariHistoryData();

                if (recoverData == null || recoverData.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery SafariHistory data is null.");
                    return false;
                }
                // TotalCount is the base for progress and for FailureCount in both writers, so it
                // must be set before either runs.
                TotalCount = recoverData.Count;

                // Only HTML and CSV are named cases; any other format that is neither merge nor
                // clone falls through to the HTML writer.
                switch (_recoveryFormat)
                {
                    case RecoveryFormat.HTML:
                        CreateHtmlMethod(recoverData);
                        break;
                    case RecoveryFormat.CSV:
                        CreateCsvMethod(recoverData);
                        break;
                    default:
                        CreateHtmlMethod(recoverData);
                        break;
                }
            }
            LogMessager.WriteInfo("-------Recovery SafariHistory End--------");

            // True is returned after merge, clone or a writer run, whatever the writer itself
            // returned.
            return true;
        }

        /// <summary>
        /// start to PC extract data.
        /// </summary>
        /// <param name="safariHistoryList">select safariHistory list.</param>
        public bool StartRecoveryDataToPC(List<SafariHistoryModel> safariHistoryList)
        {
            // Same flow as StartRecoveryData, but the entries come from the caller instead of the
            // DAL selection; merge and clone ignore the list and work from the DAL.
            LogMessager.WriteInfo("-------Start Recovery safari--------");
            if (_recoveryFormat == RecoveryFormat.Merge)
            {
                LogMessager.WriteInfo(
                    "StartMergeData method=> Merge safari.");
                SafarihistoryRecoverDetail mergeService = new SafarihistoryRecoverDetail((SafariHistoryDataDAL)RecoverDataDal);
                mergeService.StartMergeData();
            }
            else if (_recoveryFormat == RecoveryFormat.Clone)
            {
                SafarihistoryRecoverDetail cloneService = new SafarihistoryRecoverDetail((SafariHistoryDataDAL)RecoverDataDal);
                LogMessager.WriteInfo(
                 "StartMergeData method=> Clone safari.");
                cloneService.StartCloneData();
            }
            else
            {
                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.SafariHistory))
                {
                    return false;
                }
                // The list is checked after the folder is created, so an empty list leaves that
                // folder in place and returns false.
                if (safariHistoryList == null || safariHistoryList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery SafariHistory data is null.");
                    return false;
                }
                TotalCount = safariHistoryList.Count;

                switch (_recoveryFormat)
                {
                    case RecoveryFormat.HTML:
                        CreateHtmlMethod(safariHistoryList);
                        break;
                    case RecoveryFormat.CSV:
                        CreateCsvMethod(safariHistoryList);
                        break;
                    default:
                        CreateHtmlMethod(safariHistoryList);
                        break;
                }
            }
            LogMessager.WriteInfo("-------Recovery SafariHistory End--------");

            return true;
        }

        /// <summary>
        /// create HTML data method.
        /// </summary>
        /// <param name="safariHistoryList">safari history list.</param>
        private bool CreateHtmlMethod(List<SafariHistoryModel> safariHistoryList)
        {
            // headHtmlData collects the page head and opening body while bodyHtmlData collects
            // rows; they are joined only after the loop, so a skipped run writes no file.
            List<string> headHtmlData = new List<string>();
            List<string> bodyHtmlData = new List<string>();

            // The bookmark HTML builder is reused for history rows: the base-typed reference
            // supplies DataCount, Culture and CreateDataContent, the concrete cast supplies the
            // page head, body and end fragments.
            DetailBaseRecovery bookmarkDetail = new BookmarkHTMLRecovery(false);
            bookmarkDetail.DataCount = safariHistoryList.Count;
            BookmarkHTMLRecovery safariHistoryDetail = (BookmarkHTMLRecovery)bookmarkDetail;

            headHtmlData.AddRange(safariHistoryDetail.GenerateHeadHtml());
            headHtmlData.AddRange(safariHistoryDetail.GenerateBodyHtml());

            bookmarkDetail.Culture = Culture;

            // An empty path from RecoveryCaches stops the method before any row is built or any
            // progress is reported.
            string saveSafariHistoryPath = RecoveryCaches.CreateInstence().CommonSaveFilePath(
                RecoveryDataEnum.SafariHistory.ToString(), ".html", true);

            if (string.IsNullOrEmpty(saveSafariHistoryPath))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            foreach (SafariHistoryModel model in safariHistoryList)
            {
                // A skip request ends the loop before the next entry; CheckSuspendThread is called
                // before each entry is counted.
                if (IsSkip)
                {
                    break;
                }
                CheckSuspendThread();
                // CurrCount rises for every entry attempted, including ones whose row fails, so
                // progress reaches TotalCount even when rows are dropped.
                CurrCount++;
                OnRecoveryCountProgress();
                List<string> bodyData = bookmarkDetail.CreateDataContent(model);
                // A null row set drops only this entry: it is logged, not counted as a success,
                // and ends up in FailureCount after saving.
                if (bodyData == null)
                {
                    LogMessager.WriteInfo(
                        string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                    continue;
                }
                bodyHtmlData.AddRange(bodyData);
                SuccessCount++;
            }

            // After a skip every entry, including rows already built, is counted as failed and
            // reported as skipped by title, and nothing is saved.
            if (IsSkip)
            {
                FailureCount = Convert.ToInt32(TotalCount);
                SuccessCount = 0;
                foreach (SafariHistoryModel model in safariHistoryList)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(model.Title);
                }
            }
            else
            {
                headHtmlData.AddRange(bodyHtmlData);
                headHtmlData.AddRange(safariHistoryDetail.GenerateEndHtml());

                // A nonzero result means the save failed; -39 also raises the disk-space event,
                // and in every failing case all entries are reported as failed and SuccessCount is
                // reset to zero.
                int result = RecoveryHelp.CommonSaveDataToFile(saveSafariHistoryPath, headHtmlData);
                if (result != 0)
                {
                    if (result == -39)
                    {
                        OnDiskSpaceException();
                    }
                    foreach (SafariHistoryModel model in safariHistoryList)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(model.Title);
                    }
                    LogMessager.WriteInfo(
                        string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                    FailureCount = Convert.ToInt32(TotalCount);
                    SuccessCount = 0;
                }
                else
                {
                    // Example: 10 entries with 2 null row sets give SuccessCount 8 and
                    // FailureCount 10 - 8 = 2.
                    FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
                }
            }
            // Both lists are cleared and dropped once the file has been written or abandoned.
            bodyHtmlData.Clear();
            bodyHtmlData = null;
            headHtmlData.Clear();
            headHtmlData = null;
            return true;
        }

        /// <summary>
        /// create CSV data.
        /// </summary>
        /// <param name="safariHistoryList">safari history list.</param>
        private bool CreateCsvMethod(List<SafariHistoryModel> safariHistoryList)
        {
            // The CSV writer follows the HTML one, but rows are appended straight after a single
            // header line in one list, and Culture is set before that header is built.
            DetailBaseRecovery bookmarkDetail = new BookmarkCSVRecovery(false);
            bookmarkDetail.DataCount = safariHistoryList.Count;
            bookmarkDetail.Culture = Culture;

            RecoveryCaches instence = RecoveryCaches.CreateInstence();
            BookmarkCSVRecovery safariHistoryDetail = (BookmarkCSVRecovery)bookmarkDetail;
            string saveSafariHistoryPath = instence.CommonSaveFilePath(
                 RecoveryDataEnum.SafariHistory.ToString(), ".csv", true);
            if (string.IsNullOrEmpty(saveSafariHistoryPath))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            List<string> saveTextData = new List<string>();
            // The header goes first, so a saved file always starts with it even when no row is
            // produced.
            saveTextData.Add(safariHistoryDetail.CreateCSVFileHeadData());

            foreach (SafariHistoryModel model in safariHistoryList)
            {
                // No skip branch follows this loop: rows built before a skip are still saved, and
                // FailureCount becomes TotalCount minus the rows built.
                if (IsSkip)
                {
                    break;
                }
                CheckSuspendThread();
                CurrCount++;
                OnRecoveryCountProgress();
                List<string> saveDatas = bookmarkDetail.CreateDataContent(model);
                if (saveDatas == null)
                {
                    LogMessager.WriteInfo(
                        string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                    continue;
                }
                saveTextData.AddRange(saveDatas);
                SuccessCount++;
            }

            // Result handling matches the HTML writer: nonzero fails every entry in the file, and
            // -39 also raises the disk-space event.
            int result = RecoveryHelp.CommonSaveDataToFile(saveSafariHistoryPath, saveTextData);
            if (result != 0)
            {
                if (result == -39)
                {
                    OnDiskSpaceException();
                }
                foreach (SafariHistoryModel model in safariHistoryList)
                {
                    ResultDataManager.getInstence().AddFailedToCollection(model.Title);
                }
                LogMessager.WriteInfo(
                    string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                FailureCount = Convert.ToInt32(TotalCount);
                SuccessCount = 0;
            }
            else
            {
                // On success only entries whose rows could not be built count as failures.
                FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            }
            saveTextData.Clear();
            saveTextData = null;

            return true;
        }

        /// <summary>
        /// clean caches data.
        /// </summary>
        public override void CleanCachesData()
        {
        }
    }
}
