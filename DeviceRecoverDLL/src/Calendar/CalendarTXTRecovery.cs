/*
 * Formats calendar or reminder records as tab-separated text blocks for the TXT export. Each block
 * repeats the dashed rule and the column header before the record's values. The caller writes
 * GetFileName's line ahead of each block. The constructor flag only chooses the export name,
 * "Calendar" or "Reminder".
 */
using System.Collections.Generic;
using System.Text;
using DeviceRecoverDLL.Interface;
using SqliteDAO.Model;

namespace DeviceRecoverDLL.RecoveryDevice.Calendar
{
    internal class CalendarTXTRecovery : DetailBaseRecovery, IRecoveryTXT
    {
        bool IsCalendar;

        public CalendarTXTRecovery(bool isCalendar)
        {
            this.IsCalendar = isCalendar;
        }
        public string GetRecoveryItemName()
        {
            return this.IsCalendar ? "Calendar" : "Reminder";
        }

        public List<string> CreateTxtFileHeadData()
        {
            string head1 = "-------------------------------------------------------------------------------------------------------------------";
            string head2 = "Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time";

            // The parts are later joined with no separator beyond the "\r" entries, so the rule
            // and header lines each end with a bare carriage return.
            return new List<string> { head1, "\r", head2, "\r" };
        }

        public override string GetFileName(DataBaseModel model)
        {
            // The model must be a CalendarModel. An empty Summary gives "Unknown"; otherwise the
            // summary goes through CorrectFileName.
            CalendarModel calendarMode = model as CalendarModel;
            if (string.IsNullOrEmpty(calendarMode.Summary))
                return "Unknown";
            return ToolsHelper.Tool.Tools.CorrectFileName(calendarMode.Summary);
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            CalendarModel calendarMode = model as CalendarModel;
            List<string> list = new List<string>();
            StringBuilder sb = new StringBuilder();

            // The header is rebuilt and prepended for every record, not once per file.
            foreach (var item in this.CreateTxtFileHeadData())
            {
                sb.Append(item);
            }
            // Every field goes through the base class's ConvertContent, even when empty. Fields
            // are separated by tabs in header order.
            sb.Append(ConvertContent(calendarMode.Summary));
            sb.Append("\t");

            sb.Append(ConvertContent(calendarMode.Description));
            sb.Append("\t");

            sb.Append(ConvertContent(calendarMode.Location));
            sb.Append("\t");

            sb.Append(ConvertContent(calendarMode.Url));
            sb.Append("\t");

            // AllDay is appended as bool text, "True" or "False".
            sb.Append(calendarMode.AllDay);
            sb.Append("\t");

            sb.Append(ConvertContent(calendarMode.CreationDateText));
            sb.Append("\t");

            sb.Append(ConvertContent(calendarMode.StartTimeText));
            sb.Append("\t");

            sb.Append(this.ConvertContent(calendarMode.EndTimeText));
            // Two CRLF pairs end the block, leaving a blank line before the next record's name
            // line.
            sb.Append("\r\n");
            sb.Append("\r\n");
            list.Add(sb.ToString());
            return list;
        }
    }
}
