/*
 * Connects the Calendar category to the shared base, adds editing of a single event, and maps
 * HttpCalendarEventModel by id and title for delete and import error reports.
 */
using System.Collections.Generic;
using AdHttpCommLibrary.Model;

namespace AdHttpCommLibrary.Communicate.Calendar
{
    /// <summary>
    /// 手机日历: 查询(按日历分组)、导入、修改、删除事件
    /// </summary>
    public class HttpCalendar : BaseHttpCommunicate
    {
        public HttpCalendar(string ipAddressPort) : base(ipAddressPort, AdHttpRequestURLManager.Calendar)
        {
        }

        public string Edit(HttpCalendarEventModel calendarEvent)
        {
            // A single event is wrapped in a list, so the phone receives a JSON array.
            return PostResult(AdHttpRequestURLManager.Edit, new List<HttpCalendarEventModel> { calendarEvent });
        }

        protected override ItemInfo GetItemInfo(object item)
        {
            HttpCalendarEventModel model = item as HttpCalendarEventModel;
            // Only Id and Name are set, which is enough for Delete; the remote path is left unset.
            return model == null ? null : new ItemInfo { Id = model.id, Name = model.title };
        }

        protected override string GetRecordName(object data)
        {
            // A null or non-event record, or a missing title, yields an empty name.
            return (data as HttpCalendarEventModel)?.title ?? string.Empty;
        }
    }
}
