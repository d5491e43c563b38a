// Stands in for the absent FormatHelpers library: writes iCalendar (RFC 5545) text.
using System;
using System.Collections.Generic;

namespace FormatHelpers.Calendar
{
    public class ICSHelper
    {
        public List<string> CreateICSHead(string calendarName)
        {
            return new List<string>()
            {
                "BEGIN:VCALENDAR",
                "VERSION:2.0",
                "PRODID:-//DeviceRecoverDLL//Calendar Export//EN",
                "CALSCALE:GREGORIAN",
                "X-WR-CALNAME:" + Escape(calendarName)
            };
        }

        /// <summary>
        /// Times are written in UTC.
        /// </summary>
        public List<string> CreateICSEvent(IcsDataModel model)
        {
            List<string> lines = new List<string>();
            lines.Add("BEGIN:VEVENT");
            lines.Add("UID:" + Guid.NewGuid().ToString().ToUpper());
            lines.Add("DTSTAMP:" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'"));
            lines.Add("DTSTART:" + model.StartDate.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'"));
            lines.Add("DTEND:" + model.EndDate.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'"));
            lines.Add("SUMMARY:" + Escape(model.Summary));
            lines.Add("END:VEVENT");
            return lines;
        }

        public List<string> CreateICSEnd()
        {
            return new List<string>() { "END:VCALENDAR" };
        }

        private static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";
            return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }
}
