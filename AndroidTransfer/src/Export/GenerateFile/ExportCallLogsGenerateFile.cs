/*
 * Exports Android call logs as one HTML or text file per group in androidCallLogList, with each
 * file named after the group's Cachedname. A group's entries are filtered by IsChecked unless the
 * instance was built with isAllExport true (the default), in which case every entry is written.
 * Each file is saved separately, so a failed write only marks that group as failed. The exception
 * is disk full, which marks that group and every later group as skipped and stops the loop. HTML
 * pages are assembled from CreateHtmlHead, CreateHtmlBody, CreateHtmlTable and CreateHtmlEnd in
 * that order, and both export methods return true.
 */
using System;
using System.Collections.Generic;
using AndroidTransfer.Model;
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using System.Linq;
using System.Text;
using ToolsHelper;
using AndroidTransfer.ViewModel;
using ToolsHelper.Tool;
using ToolsHelper.ResultData;
using AndroidTransfer.Model.AndroidModel;

namespace AndroidTransfer.Export.GenerateFile
{
    public class ExportCallLogsGenerateFile : GenerateRecoverBase
    {
        /// <summary>
        /// Fixed at construction. When true, every entry in a group is exported. When false, only
        /// entries with IsChecked set are exported.
        /// </summary>
        private bool _isAllExport;

        public ExportCallLogsGenerateFile(bool isAllExport = true)
        {
            _isAllExport = isAllExport;
        }
        /// <summary>
        /// Handles each group in turn: count, skip check, name and path, then rows and save. The
        /// head lines are built once and reused for every page. SuccessCount starts at 0 and counts
        /// rows, not files.
        /// </summary>
        public override bool CreateHtmlMethod()
        {
            bool isSuccess = true;
            SuccessCount = 0;
            string fileExtName = ".html";
            SingleTransfer transfer = SingleTransfer.GetInstance();

            List<string> htmlHeadContent = CreateHtmlHead();
            for (int i = 0; i < androidCallLogList.Count; i++)
            {
                AndroidCallLogDataModel entity = androidCallLogList[i];
                // DataCount only grows in checked-only mode, by the number of checked entries in
                // each group as that group is reached. This happens before the skip check, so
                // skipped groups still count. In all-export mode this method leaves DataCount
                // unchanged.
                if (entity.CallmodelList != null && !_isAllExport)
                {
                    // Count
                    List<AndroidCallLogDataModel> checkedCallmodelList = entity.CallmodelList.ToList().FindAll(p => p.IsChecked);
                    DataCount += checkedCallmodelList == null ? 0 : checkedCallmodelList.Count;
                }
                // Once IsSkip is set, each remaining group is recorded as skipped by TitleName.
                // The loop continues rather than breaking so that every later group gets recorded.
                if (IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(entity.TitleName);
                    continue;
                }
                CheckSuspendThread();
                // File path
                string fileName = Tools.CorrectFileName(entity.Cachedname);
                // Falls back to "Unknown" when CorrectFileName yields null or empty text.
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Unknown";
                }
                string filePath = transfer.CommonSaveFilePath(this.ExportFolder, fileName, fileExtName, true);
                if (string.IsNullOrEmpty(filePath))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Create file path is failed.");
                    ResultDataManager.getInstence().AddSkipToCollection(entity.TitleName);
                    continue;
                }
                OnTransferFileInfoEvent(fileName);
                List<string> htmlBodyContent = CreateHtmlBody(fileName);
                List<string> htmlContentList = new List<string>();
                // This check comes after the path is resolved and the file-info event is raised. A
                // group with a null entry list is reported as skipped, and no file is written for
                // it.
                if (entity.CallmodelList == null)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(entity.TitleName);
                    continue;
                }
                foreach (var callHistoryModel in entity.CallmodelList)
                {
                    if (callHistoryModel.IsChecked || _isAllExport)
                    {
                        this.CheckSuspendThread();
                        // A skip inside the row loop stops adding rows. The page is still saved
                        // below with the rows built so far.
                        if (IsSkip)
                        {
                            break;
                        }
                        string content = CreateHtmlContent(callHistoryModel);
                        htmlContentList.Add(content);
                        SuccessCount++;
                        this.OnTransferResultEvent(SuccessCount);
                    }
                }
                // CreateHtmlTable wraps the rows in place, so an empty row list still produces an
                // empty table element.
                List<string> htmlTableContent = CreateHtmlTable(htmlContentList);
                List<string> htmlEndContent = CreateHtmlEnd();
                List<string> htmlList = new List<string>();
                htmlList.AddRange(htmlHeadContent);
                htmlList.AddRange(htmlBodyContent);
                htmlList.AddRange(htmlTableContent);
                htmlList.AddRange(htmlEndContent);
                int state = transfer.CommonSaveDataToFile(filePath, htmlList, false);
                if (state != (int)DeviceManagerTransferResult.TransferSuccess)
                {
                    if ((int)DeviceManagerTransferResult.TransferOPDiskFull == state)
                    {
                        // j starts at i, so the current group and every later one are recorded as
                        // skipped by Cachedname, and then the export stops. For example, with five
                        // groups and disk full at index 2, groups 2, 3 and 4 are skipped, while
                        // files 0 and 1 stay on disk.
                        for (int j = i; j < androidCallLogList.Count(); j++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(androidCallLogList[j].Cachedname, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                        break;
                    }
                    // Any other failed state records only this file name as failed, and the loop
                    // moves on to the next group.
                    ResultDataManager.getInstence().AddFailedToCollection(fileName);
                }
            }
            return isSuccess;
        }

        List<string> CreateHtmlEnd()
        {
            List<string> htmlEndContent = new List<string>();
            htmlEndContent.Add("</div></div></body></html>");
            return htmlEndContent;
        }

        /// <summary>
        /// Changes the given list in place by inserting the opening table tag at index 0 and
        /// appending the closing tag. It then returns that same list, and passes null through
        /// unchanged.
        /// </summary>
        List<string> CreateHtmlTable(List<string> tableData)
        {
            if (tableData != null)
            {
                tableData.Insert(0, "<table cellpadding=\"0\" cellspacing=\"0\" width=\"604\" >");
                tableData.Add("</table>");
            }

            return tableData;
        }

        /// <summary>
        /// Produces one table row with four cells: number, date, type and duration. The cell widths
        /// 175 + 225 + 100 + 104 add up to the table's width of 604.
        /// </summary>
        string CreateHtmlContent(AndroidCallLogDataModel callHistoryModel)
        {
            StringBuilder stringBuilderData = new StringBuilder();
            stringBuilderData.Append(string.Format("<tr><td width=\"175\">{0}</td>", callHistoryModel.Number));
            stringBuilderData.Append(string.Format("<td width=\"225\">{0}</td>", callHistoryModel.Binddate));
            stringBuilderData.Append(string.Format("<td width=\"100\">{0}</td>", callHistoryModel.TypeTxt.ToString()));
            stringBuilderData.Append(string.Format("<td width=\"104\">{0}</td></tr>", callHistoryModel.DurationTxt));
            return stringBuilderData.ToString();
        }

        /// <summary>
        /// Opens the page body. The title bar shows the corrected file name, and the content div is
        /// closed later by CreateHtmlEnd.
        /// </summary>
        List<string> CreateHtmlBody(string callLogName)
        {
            List<string> htmlbodyHead = new List<string>();
            htmlbodyHead.Add("<body><div class=\"wrap\">");
            htmlbodyHead.Add(string.Format("<div class=\"top\">{0}</div>", callLogName));
            htmlbodyHead.Add("<div class=\"cont\">");
            return htmlbodyHead;
        }

        #region create html method

        /// <summary>
        /// Builds the shared page head, with the page title taken from a localized resource and
        /// inline CSS for the wrap, top bar and table cells.
        /// </summary>
        List<string> CreateHtmlHead()
        {
            List<string> htmlHead = new List<string>();
            htmlHead.Add("<!DOCTYPE html><html><head>");
            htmlHead.Add("<meta charset=\"utf-8\" />");
            htmlHead.Add(string.Format("<title>{0}</title>", LanguageResManager.GetResourceValue("MenuItem_CallLog")));
            htmlHead.Add("<style type=\"text/css\">");
            htmlHead.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            htmlHead.Add("body{ background: #eee}");
            htmlHead.Add(".wrap{ width: 640px; margin: 0 auto;}");
            htmlHead.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            htmlHead.Add(".cont{ background: #fff; padding: 18px;}");
            htmlHead.Add(".cont h1{ height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}");
            htmlHead.Add(".cont p{ font-size: 14px;  line-height:24px; color: #000; margin: 14px 0 0 0;}");
            htmlHead.Add(".cont table td{ font-size: 14px; text-align: left; line-height: 18px; padding: 30px 0 0 0;}");
            htmlHead.Add("</style></head>");
            return htmlHead;
        }
        #endregion

        public override bool CreateCsvMethod()
        {
            return false;
        }
        /// <summary>
        /// Same per-group flow as CreateHtmlMethod, except that CreateTXTDataContent builds the
        /// lines and does the row counting and progress events. A group whose content comes back
        /// null is recorded as skipped.
        /// </summary>
        public override bool CreateTextMethod()
        {
            bool isSuccess = true;
            SuccessCount = 0;
            string fileExtName = ".txt";
            SingleTransfer transfer = SingleTransfer.GetInstance();
            for (int i = 0; i < androidCallLogList.Count; i++)
            {
                AndroidCallLogDataModel entity = androidCallLogList[i];
                if (entity.CallmodelList != null && !_isAllExport)
                {
                    // Count
                    List<AndroidCallLogDataModel> checkedCallmodelList = entity.CallmodelList.ToList().FindAll(p => p.IsChecked);
                    DataCount += checkedCallmodelList == null ? 0 : checkedCallmodelList.Count;
                }
                if (IsSkip)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(entity.TitleName);
                    continue;
                }
                CheckSuspendThread();
                // File path
                string fileName = Tools.CorrectFileName(entity.Cachedname);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Unknown";
                }
                string filePath = transfer.CommonSaveFilePath(this.ExportFolder, fileName, fileExtName, true);
                if (string.IsNullOrEmpty(filePath))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Create file path is failed.");
                    ResultDataManager.getInstence().AddSkipToCollection(entity.TitleName);
                    continue;
                }
                OnTransferFileInfoEvent(fileName);
                List<string> txtContentList = CreateTXTDataContent(entity);
                if (txtContentList == null)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(entity.TitleName);
                    continue;
                }
                int state = transfer.CommonSaveDataToFile(filePath, txtContentList, false);
                if (state != (int)DeviceManagerTransferResult.TransferSuccess)
                {
                    if ((int)DeviceManagerTransferResult.TransferOPDiskFull == state)
                    {
                        for (int j = i; j < androidCallLogList.Count(); j++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(androidCallLogList[j].Cachedname, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                        break;
                    }
                    ResultDataManager.getInstence().AddFailedToCollection(fileName);
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Returns null for a null group or for one whose entry list is null or empty. Otherwise it
        /// returns the group name, a dashed line, a tab-aligned column title and one line per
        /// exported entry, in the same order as the title: number, time, duration, type.
        /// </summary>
        List<string> CreateTXTDataContent(AndroidCallLogDataModel callLog)
        {
            if (callLog == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Create Call Log Content is Null!");
                return null;
            }
            List<string> txtContentList = new List<string>();
            txtContentList.Add(callLog.Cachedname);
            txtContentList.Add("-------------------------------------------------------------------------------------------------------------------");
            string contentHead = string.Format("{0}\t\t\t{1}\t\t{2}\t{3}", "Number", "Call Time", "Duration", "Type");
            txtContentList.Add(contentHead);
            if (callLog.CallmodelList != null && callLog.CallmodelList.Count > 0)
            {
                foreach (var callHistoryModel in callLog.CallmodelList)
                {
                    if (callHistoryModel.IsChecked || _isAllExport)
                    {
                        // IsSkip ends the row loop early. The lines built so far are still
                        // returned and saved by the caller.
                        if (IsSkip)
                        {
                            break;
                        }
                        this.CheckSuspendThread();
                        // The "Unknown" fallback and the padded number are written back into the
                        // entry itself, so this changes the model, not just the output.
                        if (String.IsNullOrEmpty(callHistoryModel.Number))
                        {
                            callHistoryModel.Number = "Unknown";
                        }
                        StringBuilder stringBuilder = new StringBuilder();
                        stringBuilder.Append(callHistoryModel.Number);
                        int it_AppendIndex;
                        // Pads the number with spaces up to 20 characters. For example, "12345" (5
                        // characters) gets 15 spaces, while a number of 20 or more characters is
                        // left as it is.
                        for (it_AppendIndex = callHistoryModel.Number.Length; it_AppendIndex < 20; it_AppendIndex++)
                        {
                            stringBuilder.Append(" ");
                        }
                        // Since the padded value is stored on the model, exporting the same entry
                        // again starts from the 20-character string and adds no more spaces.
                        callHistoryModel.Number = stringBuilder.ToString();
                        txtContentList.Add(string.Format("{0}\t{1}\t{2}\t\t{3}", callHistoryModel.Number, callHistoryModel.Binddate, callHistoryModel.DurationTxt, callHistoryModel.TypeTxt));
                        SuccessCount++;
                        this.OnTransferResultEvent(SuccessCount);
                    }
                }
            }
            else
            {
                txtContentList = null;
            }
            return txtContentList;
        }
        /// <summary>
        /// Call logs have no VCF or PDF output. Both of these overrides, like CreateCsvMethod,
        /// return false.
        /// </summary>
        public override bool CreateVcfMethod()
        {
            return false;
        }
        public override bool CreatePdfMethod()
        {
            return false;
        }
    }
}
