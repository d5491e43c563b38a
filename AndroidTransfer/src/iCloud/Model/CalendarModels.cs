using System.Collections.Generic;
using Newtonsoft.Json;

namespace AndroidTransfer.iCloud.Model
{
    /// <summary>
    /// The calendars of the account ("Collection") as the iCloud calendar service lists them.
    /// </summary>
    public class iCloudCalendarTypeResponse
    {
        [JsonProperty("Collection")]
        public List<iCloudCalendarEventModel> Collection { get; set; }
    }

    /// <summary>
    /// The events of a date range ("Event") as the iCloud calendar service lists them.
    /// </summary>
    public class iCloudCalendarEventResponse
    {
        [JsonProperty("Event")]
        public List<iCloudCalendarEventModel> Event { get; set; }
    }

    /// <summary>
    /// A calendar (Collection entry) or an event (Event entry). Dates come as arrays:
    /// [yyyyMMdd, year, month, day, hour, minute, length in minutes].
    /// </summary>
    public class iCloudCalendarEventModel
    {
        public string guid { get; set; }

        [JsonIgnore]
        public string Guid
        {
            get { return guid; }
            set { guid = value; }
        }

        /// <summary>The calendar the event belongs to.</summary>
        public string pGuid { get; set; }

        public string title { get; set; }

        public string description { get; set; }

        public string location { get; set; }

        public bool allDay { get; set; }

        public int[] startDate { get; set; }

        public int[] endDate { get; set; }

        public string subscribedUrl { get; set; }

        /// <summary>The calendar's colour ("#rrggbb"), set on Collection entries.</summary>
        public string color { get; set; }

        [JsonIgnore]
        public string startDateStr { get; set; }

        [JsonIgnore]
        public string endDateStr { get; set; }

        /// <summary>The event's detail, read on demand (iCloudClient.ReadCalendarDetailData).</summary>
        [JsonIgnore]
        public CalendarDetailModel CalendarDetailData { get; set; }
    }

    /// <summary>
    /// The answer of the event detail request: the event again, with its full description, place and URL.
    /// </summary>
    public class CalendarDetailModel
    {
        [JsonProperty("Event")]
        public List<CalendarEventDetailModel> Event { get; set; }

        public CalendarEventDetailModel GetCalendarEventDetailItem()
        {
            return Event != null && Event.Count > 0 ? Event[0] : null;
        }
    }

    public class CalendarEventDetailModel
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        public string location { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
