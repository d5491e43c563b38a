/*
 * Recovers the selected bookmarks in one of two ways. Merge and clone hand the whole bookmark
 * database to BookmarkRecoverDetail. CSV and HTML exports put every selected bookmark into one
 * file, built in memory as a list of lines: the header first, then one block per bookmark from the
 * chosen DetailBaseRecovery formatter, then an HTML footer. That list is saved with a single
 * write. Progress counters advance per bookmark, and a failed write marks every selected bookmark
 * as failed.
 */
using System;
using System.Collections.Generic;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using DeviceRecoverDLL.Utility;

namespace DeviceRecoverDLL.RecoveryDevice.Bookmarks
{
    /// <summary>
    /// Exports the selected Safari bookmarks to one HTML or CSV file, or merges or clones the
    /// bookmark database into the target backup.
    /// </summary>
    public class BookmarksRecover : RecoverBase
    {
        /// <summary>
        /// Chooses the branch in StartRecoveryData; any value other than Merge, Clone or CSV is
        /// exported as HTML.
        /// </summary>
        private RecoveryFormat _recoveryFormat;

        public BookmarksRecover(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }

        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery bookmark--------");
            // Merge and clone return the detail's own result and bypass the selection, counters
            // and file output below.
            if (_recoveryFormat == RecoveryFormat.Merge)
            {
                return new BookmarkRecoverDetail((BookmarkDataDAL)RecoverDataDal).StartMergeData();
            }
            if (_recoveryFormat == RecoveryFormat.Clone)
            {
                return new BookmarkRecoverDetail((BookmarkDataDAL)RecoverDataDal).StartCloneData();
            }
            BookmarkDataDAL dataDal = RecoverDataDal as BookmarkDataDAL;
            // Export needs the export folder and a loaded bookmark list; if either is missing
            // nothing is written and the run reports false.
            if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.SafariHistory) || dataDal == null || dataDal.BookmarkItemList == null)
            {
                return false;
            }
            // Only ticked bookmarks are exported; an empty selection is logged and reported as
            // false.
            List<BookmarkModel> recoverData = dataDal.BookmarkItemList.FindAll(n => n.IsSelected);
            if (recoverData.Count == 0)
            {
                LogMessager.WriteInfo("Recovery bookmark data is null.");
                return false;
            }
            TotalCount = recoverData.Count;

            bool isCsv = _recoveryFormat == RecoveryFormat.CSV;
            List<string> fileData = new List<string>();
            DetailBaseRecovery bookmarkDetail;
            if (isCsv)
            {
                BookmarkCSVRecovery csvDetail = new BookmarkCSVRecovery(true);
                fileData.Add(csvDetail.CreateCSVFileHeadData());
                bookmarkDetail = csvDetail;
            }
            else
            {
                // DataCount appears in the page header, so it is set to the selected total before
                // the head and body lines are produced.
                BookmarkHTMLRecovery htmlDetail = new BookmarkHTMLRecovery(true) { DataCount = recoverData.Count, Culture = Culture };
                fileData.AddRange(htmlDetail.GenerateHeadHtml());
                fileData.AddRange(htmlDetail.GenerateBodyHtml());
                bookmarkDetail = htmlDetail;
            }
            bookmarkDetail.Culture = Culture;
            // All selected bookmarks share one file named Bookmark with the format's extension.
            string savePath = RecoveryCaches.CreateInstence().CommonSaveFilePath("Bookmark", isCsv ? ".csv" : ".html", true);
            if (string.IsNullOrEmpty(savePath))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }
            foreach (BookmarkModel model in recoverData)
            {
                // Skipping ends the loop; bookmarks not yet written never reach SuccessCount and
                // so end up in FailureCount.
                if (IsSkip)
                {
                    break;
                }
                CheckSuspendThread();
                CurrCount++;
                OnRecoveryCountProgress();
                fileData.AddRange(bookmarkDetail.CreateDataContent(model));
                SuccessCount++;
            }
            // The footer closes the tags opened by the head and body lines; CSV has no footer.
            if (!isCsv)
            {
                fileData.AddRange(((BookmarkHTMLRecovery)bookmarkDetail).GenerateEndHtml());
            }
            // A failed write loses every row, so all selected titles are recorded as failed and
            // SuccessCount drops to zero; with 10 selected, FailureCount becomes 10. A result of
            // -39 also raises the disk-space event.
            int result = RecoveryHelp.CommonSaveDataToFile(savePath, fileData);
            if (result != 0)
            {
                if (result == -39)
                {
                    OnDiskSpaceException();
                }
                foreach (BookmarkModel model in recoverData)
                {
                    ResultDataManager.getInstence().AddFailedToCollection(model.Title);
                }
                SuccessCount = 0;
            }
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            LogMessager.WriteInfo("-------Recovery bookmark End--------");
            return true;
        }

        public override void CleanCachesData()
        {
        }
    }

    /// <summary>
    /// Merges or clones the source backup's bookmark database into the target backup.
    /// </summary>
    public class BookmarkRecoverDetail : RecoveryDeviceBase, IRecoverDetail
    {
        private BookmarkDataDAL _recoverDataDal;

        public BookmarkRecoverDetail(BookmarkDataDAL recoverDataDal)
        {
            this._recoverDataDal = recoverDataDal;
        }

        /// <summary>
        /// Merge passes false and clone passes true to TransferDataBase; that flag is the only
        /// difference between them.
        /// </summary>
        public bool StartMergeData()
        {
            return TransferDataBase(_recoverDataDal, false);
        }

        public bool StartCloneData()
        {
            return TransferDataBase(_recoverDataDal, true);
        }
    }
}
