/*
 * Connects the CallLog category to the shared base; it maps HttpCallLogModel by id for delete and
 * names records for import reports.
 */
using AdHttpCommLibrary.Model;

namespace AdHttpCommLibrary.Communicate.Calllog
{
    /// <summary>
    /// 手机通话记录: 查询、导入、删除
    /// </summary>
    public class HttpCallLog : BaseHttpCommunicate
    {
        public HttpCallLog(string ipAddressPort) : base(ipAddressPort, AdHttpRequestURLManager.CallLog)
        {
        }

        protected override ItemInfo GetItemInfo(object item)
        {
            HttpCallLogModel model = item as HttpCallLogModel;
            // The number is used as the name because a call record has no title.
            return model == null ? null : new ItemInfo { Id = model.id, Name = model.number };
        }

        protected override string GetRecordName(object data)
        {
            HttpCallLogModel model = data as HttpCallLogModel;
            // Uses the cached contact name, or the number when that is empty; for example, an
            // unnamed call reports just its number.
            return model == null ? string.Empty : (string.IsNullOrEmpty(model.cachedname) ? model.number : model.cachedname);
        }
    }
}
