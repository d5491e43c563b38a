/*
 * Formats calendar or reminder records as comma-separated rows under a fixed eight-column header
 * for the CSV export. The constructor flag only chooses the export name, "Calendar" or "Reminder";
 * the row layout is the same either way.
 */
using System.Collections.Generic;
using System.Text;
using DeviceRecoverDLL.Interface;
using SqliteDAO.Model;

namespace DeviceRecoverDLL.RecoveryDevice.Calendar
{
    internal class CalendarCSVRecovery : DetailBaseRecovery, IRecoveryCSV
    {
        bool IsCalendar;

        public CalendarCSVRecovery(bool isCalendar)
        {
            this.IsCalendar = isCalendar;
        }

        public string CreateCSVFileHeadData()
        {
            // The column order here must stay in step with the field order written by
            // CreateDataContent.
            return "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
        }

        public string GetRecoveryItemName()
        {
            return this.IsCalendar ? "Calendar" : "Reminder";
        }

        public override string GetFileName(DataBaseModel model)
        {
            // The model must be a CalendarModel. A record with no Summary is named "Unknown";
            // otherwise the summary passes through the shared CorrectFileName helper.
            CalendarModel calendarMode = model as CalendarModel;
            if (string.IsNullOrEmpty(calendarMode.Summary))
                return "Unknown";
            return ToolsHelper.Tool.Tools.CorrectFileName(calendarMode.Summary);
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            CalendarModel calendarMode = model as CalendarModel;
            var list = new List<string>();
            StringBuilder sb = new StringBuilder();
            // An empty text field leaves its column blank, but its comma is still written, so
            // every row has seven separators. Text fields go through CovertSpecialChar and the
            // three time fields through CovertSpecialTimeChar. Example: a record with only the
            // summary "Lunch" and AllDay false gives the converted summary followed by
            // ",,,,False,,,".
            if (!string.IsNullOrEmpty(calendarMode.Summary))
                sb.Append(this.CovertSpecialChar(calendarMode.Summary));
            sb.Append(",");
            if (!string.IsNullOrEmpty(calendarMode.Description))
                sb.Append(this.CovertSpecialChar(calendarMode.Description));
            sb.Append(",");
            if (!string.IsNullOrEmpty(calendarMode.Location))
                sb.Append(this.CovertSpecialChar(calendarMode.Location));
            sb.Append(",");
            if (!string.IsNullOrEmpty(calendarMode.Url))
                sb.Append(this.CovertSpecialChar(calendarMode.Url));
            sb.Append(",");
            // AllDay is always written, as the bool text "True" or "False".
            sb.Append(calendarMode.AllDay.ToString());
            sb.Append(",");
            if(!string.IsNullOrEmpty(calendarMode.CreationDateText))
                sb.Append(this.CovertSpecialTimeChar(calendarMode.CreationDateText));
            sb.Append(",");
            if(!string.IsNullOrEmpty(calendarMode.StartTimeText))
                sb.Append(this.CovertSpecialTimeChar(calendarMode.StartTimeText));
            sb.Append(",");
            if(!string.IsNullOrEmpty(calendarMode.EndTimeText))
                sb.Append(this.CovertSpecialTimeChar(calendarMode.EndTimeText));
            list.Add(sb.ToString());
            return list;
        }
    }
}
