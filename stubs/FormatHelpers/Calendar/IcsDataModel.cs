// Stands in for the absent FormatHelpers library: one calendar event for an .ics file.
using System;

namespace FormatHelpers.Calendar
{
    public class IcsDataModel
    {
        /// <summary>
        /// The calendar the event belongs to; one .ics file is written per calendar.
        /// </summary>
        public string ParentKeyID { get; set; }
        public string ParentKeyName { get; set; }
        public string Summary { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
