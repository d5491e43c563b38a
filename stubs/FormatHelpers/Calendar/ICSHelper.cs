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
        /// Times are written in UTC; an all-day event gets DATE values.
        /// </summary>
        public List<string> CreateICSEvent(IcsDataModel model)
        {
            List<string> lines = new List<string>();
            lines.Add("BEGIN:VEVENT");
            lines.Add("UID:" + (string.IsNullOrEmpty(model.Uid) ? Guid.NewGuid().ToString().ToUpper() : model.Uid));
            lines.Add("DTSTAMP:" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'"));
            if (model.AllDay)
            {
                lines.Add("DTSTART;VALUE=DATE:" + model.StartDate.ToString("yyyyMMdd"));
                lines.Add("DTEND;VALUE=DATE:" + (model.EndDate > model.StartDate ? model.EndDate : model.StartDate.AddDays(1)).ToString("yyyyMMdd"));
            }
            else
            {
                lines.Add("DTSTART:" + model.StartDate.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'"));
                lines.Add("DTEND:" + model.EndDate.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'"));
            }
            lines.Add("SUMMARY:" + Escape(model.Summary));
            if (!string.IsNullOrEmpty(model.Location))
                lines.Add("LOCATION:" + Escape(model.Location));
            if (!string.IsNullOrEmpty(model.Description))
                lines.Add("DESCRIPTION:" + Escape(model.Description));
            if (!string.IsNullOrEmpty(model.Url))
                lines.Add("URL:" + model.Url);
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
