/*
 * Holds call log, calendar and message records as the phone app sends them. Threads nest their
 * messages in smsList, and messages nest MMS addresses and parts. HttpSMS identifies threads by
 * the int id and messages by the string _id. It uploads a part from _data or from PartImagePath.
 */
using System.Collections.Generic;

namespace AdHttpCommLibrary.Model
{
    /// <summary>
    /// Every field here, duration and Date included, is a string, so callers must parse; Date holds
    /// milliseconds since 1970 as text, so "1000" means one second after 1970 began.
    /// </summary>
    public class HttpCallLogModel
    {
        public string id { get; set; }
        public string number { get; set; }
        public string cachedname { get; set; }
        public string duration { get; set; }
        public string type { get; set; }
        /// <summary>1970年起的毫秒数</summary>
        public string Date { get; set; }
    }

    public class HttpCalendarDataModel
    {
        public string id { get; set; }
        public string accountName { get; set; }
        public string displayName { get; set; }
        /// <summary>
        /// Each calendar carries its own events in this list.
        /// </summary>
        public List<HttpCalendarEventModel> calendarEventList { get; set; }
    }

    public class HttpCalendarEventModel
    {
        public string id { get; set; }
        public string calendarId { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string location { get; set; }
        public long dtstart { get; set; }
        public long dtend { get; set; }
    }

    public class HttpThreadsEntity
    {
        public int id { get; set; }
        /// <summary>
        /// HttpSMS uses threadsname as the item name and as the record name, and the record name
        /// falls back to empty when this is null.
        /// </summary>
        public string threadsname { get; set; }
        public List<string> recipients { get; set; }
        public string snippet { get; set; }
        public long date { get; set; }
        public int type { get; set; }
        public int message_count { get; set; }
        public bool isHeadImage { get; set; }
        public byte[] headerImage { get; set; }
        public List<HttpSMSModel> smsList { get; set; }
    }

    public class HttpSMSModel
    {
        public string _id { get; set; }
        public string thread_id { get; set; }
        public string address { get; set; }
        public string body { get; set; }
        /// <summary>
        /// date is a double here, while a thread's date is a long.
        /// </summary>
        public double date { get; set; }
        public int type { get; set; }
        public int read { get; set; }
        public int status { get; set; }
        public int smsType { get; set; }
        public string sub { get; set; }
        public int sub_cs { get; set; }
        public string ct_t { get; set; }
        public string m_cls { get; set; }
        public long m_size { get; set; }
        public int pri { get; set; }
        public string tr_id { get; set; }
        public int v { get; set; }
        public List<HttpAddressModel> addrList { get; set; }
        public List<HttpPartModel> partList { get; set; }
    }

    public class HttpAddressModel
    {
        public string address { get; set; }
        public int charset { get; set; }
        public int type { get; set; }
    }

    public class HttpPartModel
    {
        public string id { get; set; }
        public int seq { get; set; }
        public string ct { get; set; }
        public string name { get; set; }
        public int chset { get; set; }
        public string cid { get; set; }
        public string cl { get; set; }
        public string text { get; set; }
        public string partname { get; set; }
        public string attachmentUrl { get; set; }
        /// <summary>
        /// UploadSMSAtta uses these bytes first and reads PartImagePath only when _data is null;
        /// name is sent along as the attachment name.
        /// </summary>
        public byte[] _data { get; set; }
        public string PartImagePath { get; set; }
    }
}
