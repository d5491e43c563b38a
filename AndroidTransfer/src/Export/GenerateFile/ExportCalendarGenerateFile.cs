/*
 * Turns calendar items into one exported text or CSV file, with one pair of methods for the items
 * in calendarList and another pair for the items in androidCalendarList. Each Create*Method first
 * resolves a single save path titled with a localized resource string. It then builds an in-memory
 * list of lines, item by item, while checking the skip flag and raising progress events, and
 * writes the whole list with one CommonSaveDataToFile call. The write result decides whether
 * ResultDataManager records the items as done, skipped or failed. Each method consumes its source
 * list: afterwards the list is cleared and the field set to null, so a second call returns false
 * until a new list is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using ToolsHelper;
using ToolsHelper.SysLog;
using AndroidTransfer.ViewModel;
using ToolsHelper.Tool;
using AndroidTransfer.Transfer;
using ToolsHelper.ResultData;
using AndroidTransfer.Model.AndroidModel;

namespace AndroidTransfer.Export.GenerateFile
{
    /// <summary>
    /// Calendar exporter on top of GenerateRecoverBase. It reads the inherited item lists and
    /// progress members, and it only produces .txt and .csv output.
    /// </summary>
    public class ExportCalendarGenerateFile : GenerateRecoverBase
    {
        /// <summary>
        /// Writes every item in calendarList into one .txt file. It returns false only when the
        /// list is null or no path could be made. It returns true otherwise, even after a skip or a
        /// failed write, because those outcomes are reported through SuccessCount and
        /// ResultDataManager instead.
        /// </summary>
        public override bool CreateTextMethod()
        {
            if (calendarList == null)
            { return false; }

            // DataCount is set to the full list size before the loop, so progress listeners know
            // the total before any item is handled.
            DataCount = calendarList.Count;

            SingleTransfer transfer = SingleTransfer.GetInstance();
            pageTitle = LanguageResManager.GetResourceValue("MenuItem_id_22");
            // The path is resolved before any content is built, so a failure here leaves
            // SuccessCount and ResultDataManager untouched.
            var textPath = transfer.CommonSaveFilePath(ExportFolder, pageTitle, ".txt", true);
            if (String.IsNullOrEmpty(textPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            List<string> txtContentList = new List<string>();

            foreach (var model in calendarList)
            {
                // Checked at the start of each pass. Once it is set, no further items are
                // appended, and the block after the loop throws away everything built so far.
                if (IsSkip)
                {
                    break;
                }

                // Called once per item, before that item's lines are built.
                this.CheckSuspendThread();

                this.OnTransferFileInfoEvent(model.Summary);

                // Each item adds a name line from GetFileName, then the single block from
                // CreateDataContent. For example, an item with Summary "Team sync" adds the
                // corrected "Team sync" line, followed by a block holding the separator, the
                // column titles and the tab-separated values.
                txtContentList.Add(GetFileName(model));
                txtContentList.AddRange(CreateDataContent(model));
                // SuccessCount counts items appended to the buffer, not items written to disk. It
                // is reset to 0 below whenever nothing reaches the file.
                SuccessCount++;
                this.OnTransferResultEvent(SuccessCount);
            }
            // A skip means no file is written at all. Every item in the list, including those
            // already appended, is recorded as skipped.
            if (IsSkip)
            {
                SuccessCount = 0;
                for (int i = 0; i < calendarList.Count(); i++)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(calendarList[i].Summary);
                }
            }
            else
            {
                // The whole buffer is saved in one call, so the result covers all items at once.
                // On success SuccessCount is kept. On disk full every item is recorded as skipped
                // with an extra string argument. Any other state records every item as failed.
                int state = transfer.CommonSaveDataToFile(textPath, txtContentList);
                if (state != (int)DeviceManagerTransferResult.TransferSuccess)
                {
                    SuccessCount = 0;
                    if ((int)DeviceManagerTransferResult.TransferOPDiskFull == state)
                    {
                        for (int i = 0; i < calendarList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(calendarList[i].Summary, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                    }
                    else
                    {
                        for (int i = 0; i < calendarList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(calendarList[i].Summary);
                        }
                    }
                }
            }
            //Clear Data
            txtContentList.Clear();
            txtContentList = null;
            // After this, calendarList is null, so calling either calendarList method again
            // returns false at its null check.
            calendarList.Clear();
            calendarList = null;
            return true;
        }

        /// <summary>
        /// Follows the same flow as CreateTextMethod. The differences are that the buffer starts
        /// with the fixed header from CreateCSVFileHeadData, and each item adds exactly one line.
        /// </summary>
        public override bool CreateCsvMethod()
        {
            if (calendarList == null)
            { return false; }
            SingleTransfer transfer = SingleTransfer.GetInstance();

            DataCount = calendarList.Count;

            pageTitle = LanguageResManager.GetResourceValue("MenuItem_id_22");
            var textPath = transfer.CommonSaveFilePath(ExportFolder, pageTitle, ".csv", true);
            if (String.IsNullOrEmpty(textPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            List<string> txtContentList = new List<string>();
            //Head
            txtContentList.Add(CreateCSVFileHeadData());
            //Content
            foreach (var model in calendarList)
            {
                if (IsSkip)
                {
                    break;
                }

                this.CheckSuspendThread();

                this.OnTransferFileInfoEvent(model.Summary);

                // Each row is one comma-separated line from CreateCsvDataRow, with no title line
                // before it.
                txtContentList.Add(CreateCsvDataRow(model));
                SuccessCount++;
                this.OnTransferResultEvent(SuccessCount);
            }

            // Same outcome rules as the text export: a skip or failed save resets SuccessCount to
            // 0 and records every item, because the single file holds all of them.
            if (IsSkip)
            {
                SuccessCount = 0;
                for (int i = 0; i < calendarList.Count(); i++)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(calendarList[i].Summary);
                }
            }
            else
            {
                int state = transfer.CommonSaveDataToFile(textPath, txtContentList);
                if (state != (int)DeviceManagerTransferResult.TransferSuccess)
                {
                    SuccessCount = 0;
                    if ((int)DeviceManagerTransferResult.TransferOPDiskFull == state)
                    {
                        for (int i = 0; i < calendarList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(calendarList[i].Summary, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                    }
                    else
                    {
                        for (int i = 0; i < calendarList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(calendarList[i].Summary);
                        }
                    }
                }
            }
            //Clear Data
            txtContentList.Clear();
            txtContentList = null;
            calendarList.Clear();
            calendarList = null;
            return true;
        }

        /// <summary>
        /// Builds one string per item. It starts with the separator and title pieces from
        /// CreateTxtFileHeadData, then adds eight tab-separated values and ends with two CRLF
        /// pairs, which leave a blank line before the next item's name line. The string is wrapped
        /// in a one-element list so callers can use AddRange.
        /// </summary>
        public List<string> CreateDataContent(CalendarItemModel model)
        {
            List<string> allStringList = new List<string>();

            //Content
            StringBuilder stringBuilderData = new StringBuilder();
            foreach (var head in CreateTxtFileHeadData())
            {
                stringBuilderData.Append(head);
            }
            // Each text value passes through ConvertContent before being appended, in the same
            // order as the titles in CreateTxtFileHeadData.
            stringBuilderData.Append(ConvertContent(model.Summary));
            stringBuilderData.Append("\t");
            stringBuilderData.Append(ConvertContent(model.Description));
            stringBuilderData.Append("\t");
            stringBuilderData.Append(ConvertContent(model.Location));
            stringBuilderData.Append("\t");
            stringBuilderData.Append(ConvertContent(model.Url));
            stringBuilderData.Append("\t");
            // AllDay is the one value that skips ConvertContent. StringBuilder.Append writes it in
            // its default string form.
            stringBuilderData.Append(model.AllDay);
            stringBuilderData.Append("\t");
            stringBuilderData.Append(ConvertContent(model.CreationDateText));
            stringBuilderData.Append("\t");
            stringBuilderData.Append(ConvertContent(model.StartTimeString));
            stringBuilderData.Append("\t");
            stringBuilderData.Append(ConvertContent(model.EndTimeString));
            stringBuilderData.Append("\r\n");
            stringBuilderData.Append("\r\n");

            allStringList.Add(stringBuilderData.ToString());
            return allStringList;
        }

        /// <summary>
        /// The caller joins these pieces with no separator, so the bare "\r" entries are the only
        /// breaks between the dashed line, the title row and the first value row. The titles are
        /// fixed English text, unlike the Android header, which is localized.
        /// </summary>
        public List<string> CreateTxtFileHeadData()
        {
            return new List<string>() { "-------------------------------------------------------------------------------------------------------------------", "\r",
                    "Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time", "\r"};
        }

        /// <summary>
        /// Fixed English title row for the calendarList CSV. CreateCsvDataRow must keep the same
        /// eight-field order.
        /// </summary>
        public string CreateCSVFileHeadData()
        {
            return "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
        }

        /// <summary>
        /// Produces a line with no trailing line break. The CSV layout depends on
        /// CommonSaveDataToFile writing each list entry as its own line.
        /// </summary>
        private string CreateCsvDataRow(CalendarItemModel model)
        {
            // Eight comma-separated fields in the same order as CreateCSVFileHeadData.
            StringBuilder stringBuilderData = new StringBuilder();
            stringBuilderData.Append(ConvertContent(model.Summary));
            stringBuilderData.Append(",");
            stringBuilderData.Append(ConvertContent(model.Description));
            stringBuilderData.Append(",");
            stringBuilderData.Append(ConvertContent(model.Location));
            stringBuilderData.Append(",");
            stringBuilderData.Append(ConvertContent(model.Url));
            stringBuilderData.Append(",");
            stringBuilderData.Append(model.AllDay);
            stringBuilderData.Append(",");
            stringBuilderData.Append(ConvertContent(model.CreationDateText));
            stringBuilderData.Append(",");
            stringBuilderData.Append(ConvertContent(model.StartTimeString));
            stringBuilderData.Append(",");
            stringBuilderData.Append(ConvertContent(model.EndTimeString));
            return stringBuilderData.ToString();
        }

        /// <summary>
        /// Returns "Unknown" for a null or empty Summary, otherwise Summary passed through
        /// Tools.CorrectFileName. The result is only the item's name line inside the text file, not
        /// a path.
        /// </summary>
        public string GetFileName(CalendarItemModel model)
        {
            if (String.IsNullOrEmpty(model.Summary))
            {
                return "Unknown";
            }

            return Tools.CorrectFileName(model.Summary);
        }

        /// <summary>
        /// Calendar export has no HTML, VCF or PDF output. These three overrides return false
        /// without touching either list.
        /// </summary>
        public override bool CreateHtmlMethod()
        {
            return false;
        }

        public override bool CreateVcfMethod()
        {
            return false;
        }

        public override bool CreatePdfMethod()
        {
            return false;
        }


        /// <summary>
        /// Same flow as CreateTextMethod, but for androidCalendarList, with TitleCalendarEvent used
        /// as the item's label in events and result records.
        /// </summary>
        public override bool CreateAndroidTextMethod()
        {
            if (androidCalendarList == null)
            { return false; }

            DataCount = androidCalendarList.Count;

            SingleTransfer transfer = SingleTransfer.GetInstance();
            pageTitle = LanguageResManager.GetResourceValue("MenuItem_id_22");
            var textPath = transfer.CommonSaveFilePath(ExportFolder, pageTitle, ".txt", true);
            if (String.IsNullOrEmpty(textPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            List<string> txtContentList = new List<string>();

            foreach (var model in androidCalendarList)
            {
                if (IsSkip)
                {
                    break;
                }

                this.CheckSuspendThread();

                this.OnTransferFileInfoEvent(model.TitleCalendarEvent);

                // TitleCalendarEvent goes straight through Tools.CorrectFileName. Unlike
                // GetFileName, there is no "Unknown" fallback for an empty title.
                txtContentList.Add(Tools.CorrectFileName(model.TitleCalendarEvent));
                txtContentList.AddRange(CreateAndroidDataContent(model, true));
                SuccessCount++;
                this.OnTransferResultEvent(SuccessCount);
            }
            if (IsSkip)
            {
                SuccessCount = 0;
                for (int i = 0; i < androidCalendarList.Count(); i++)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(androidCalendarList[i].TitleCalendarEvent);
                }
            }
            else
            {
                int state = transfer.CommonSaveDataToFile(textPath, txtContentList);
                if (state != (int)DeviceManagerTransferResult.TransferSuccess)
                {
                    SuccessCount = 0;
                    if ((int)DeviceManagerTransferResult.TransferOPDiskFull == state)
                    {
                        for (int i = 0; i < androidCalendarList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(androidCalendarList[i].TitleCalendarEvent, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                    }
                    else
                    {
                        for (int i = 0; i < androidCalendarList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(androidCalendarList[i].TitleCalendarEvent);
                        }
                    }
                }
            }
            //Clear Data
            txtContentList.Clear();
            txtContentList = null;
            androidCalendarList.Clear();
            androidCalendarList = null;
            return true;
        }

        /// <summary>
        /// Same flow as CreateCsvMethod for androidCalendarList. The header, however, is built from
        /// five localized resource values, so the column titles follow the current language.
        /// </summary>
        public override bool CreateAndroidCsvMethod()
        {
            if (androidCalendarList == null)
            { return false; }
            SingleTransfer transfer = SingleTransfer.GetInstance();

            DataCount = androidCalendarList.Count;

            pageTitle = LanguageResManager.GetResourceValue("MenuItem_id_22");
            var textPath = transfer.CommonSaveFilePath(ExportFolder, pageTitle, ".csv", true);
            if (String.IsNullOrEmpty(textPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            List<string> txtContentList = new List<string>();
            //Head
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(LanguageResManager.GetResourceValue("Calendar_id_4"));
            stringBuilder.Append(",");
            stringBuilder.Append(LanguageResManager.GetResourceValue("DeviceDetailed_Description"));
            stringBuilder.Append(",");
            stringBuilder.Append(LanguageResManager.GetResourceValue("MenuItem_id_95"));
            stringBuilder.Append(",");
            stringBuilder.Append(LanguageResManager.GetResourceValue("icloud_reminder_11"));
            stringBuilder.Append(",");
            stringBuilder.Append(LanguageResManager.GetResourceValue("icloud_reminder_12"));
            // The header ends in a comma and a space, matching the trailing comma and space that
            // every data row gets from CreateAndroidDataContent.
            stringBuilder.Append(", ");

            txtContentList.Add(stringBuilder.ToString());
            // A line holding a single space sits between the header and the first data row.
            txtContentList.Add(" ");
            //Content
            foreach (var model in androidCalendarList)
            {
                if (IsSkip)
                {
                    break;
                }

                this.CheckSuspendThread();

                this.OnTransferFileInfoEvent(model.TitleCalendarEvent);

                // Passing false selects the comma-separated row form, which is a single line per
                // item with no header repeated.
                txtContentList.AddRange(CreateAndroidDataContent(model, false));
                SuccessCount++;
                this.OnTransferResultEvent(SuccessCount);
            }

            if (IsSkip)
            {
                SuccessCount = 0;
                for (int i = 0; i < androidCalendarList.Count(); i++)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(androidCalendarList[i].TitleCalendarEvent);
                }
            }
            else
            {
                int state = transfer.CommonSaveDataToFile(textPath, txtContentList);
                if (state != (int)DeviceManagerTransferResult.TransferSuccess)
                {
                    SuccessCount = 0;
                    if ((int)DeviceManagerTransferResult.TransferOPDiskFull == state)
                    {
                        for (int i = 0; i < androidCalendarList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(androidCalendarList[i].TitleCalendarEvent, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                        }
                    }
                    else
                    {
                        for (int i = 0; i < androidCalendarList.Count(); i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(androidCalendarList[i].TitleCalendarEvent);
                        }
                    }
                }
            }
            //Clear Data
            txtContentList.Clear();
            txtContentList = null;
            androidCalendarList.Clear();
            androidCalendarList = null;
            return true;
        }

        /// <summary>
        /// isTxt chooses the layout. True gives a text block: the localized header from
        /// CreateAndroidTxtFileHeadData, five tab-separated values and two CRLF pairs. False gives
        /// one CSV row: five comma-separated values followed by a comma and a space. Both forms
        /// keep the same value order as their headers.
        /// </summary>
        public List<string> CreateAndroidDataContent(CalendarEventViewModel model, bool isTxt)
        {
            List<string> allStringList = new List<string>();

            //Content
            StringBuilder stringBuilderData = new StringBuilder();
            if (isTxt)
            {
                foreach (var head in CreateAndroidTxtFileHeadData())
                {
                    stringBuilderData.Append(head);
                }
                stringBuilderData.Append(ConvertContent(model.TitleCalendarEvent));
                stringBuilderData.Append("\t");
                stringBuilderData.Append(ConvertContent(model.DescriptionCalendarEvent));
                stringBuilderData.Append("\t");
                stringBuilderData.Append(ConvertContent(model.Location));
                stringBuilderData.Append("\t");
                stringBuilderData.Append(ConvertContent(model.StartTimeCalender));
                stringBuilderData.Append("\t");
                stringBuilderData.Append(ConvertContent(model.EndTimeCalendarEvent));
                stringBuilderData.Append("\r\n");
                stringBuilderData.Append("\r\n");
            }
            else
            {
                stringBuilderData.Append(ConvertContent(model.TitleCalendarEvent));
                stringBuilderData.Append(",");
                stringBuilderData.Append(ConvertContent(model.DescriptionCalendarEvent));
                stringBuilderData.Append(",");
                stringBuilderData.Append(ConvertContent(model.Location));
                stringBuilderData.Append(",");
                stringBuilderData.Append(ConvertContent(model.StartTimeCalender));
                stringBuilderData.Append(",");
                stringBuilderData.Append(ConvertContent(model.EndTimeCalendarEvent));
                stringBuilderData.Append(",");
                stringBuilderData.Append(" ");
            }
            allStringList.Add(stringBuilderData.ToString());
            return allStringList;
        }

        /// <summary>
        /// Builds a fresh list on each call: the dashed line, a CRLF, the localized title row and a
        /// CRLF. CreateAndroidDataContent calls it for every item, so each text block repeats the
        /// header and repeats the five resource lookups.
        /// </summary>
        public List<string> CreateAndroidTxtFileHeadData()
        {
            List<string> stringlist = new List<string>() { "-------------------------------------------------------------------------------------------------------------------", "\r\n", };
            StringBuilder stringBuilderData = new StringBuilder();

            stringBuilderData.Append(LanguageResManager.GetResourceValue("Calendar_id_4"));
            stringBuilderData.Append("\t");
            stringBuilderData.Append(LanguageResManager.GetResourceValue("DeviceDetailed_Description"));
            stringBuilderData.Append("\t");
            stringBuilderData.Append(LanguageResManager.GetResourceValue("MenuItem_id_95"));
            stringBuilderData.Append("\t");
            stringBuilderData.Append(LanguageResManager.GetResourceValue("icloud_reminder_11"));
            stringBuilderData.Append("\t");
            stringBuilderData.Append(LanguageResManager.GetResourceValue("icloud_reminder_12"));
            stringlist.Add(stringBuilderData.ToString());
            stringlist.Add("\r\n");
            return stringlist;
        }
    }
}
