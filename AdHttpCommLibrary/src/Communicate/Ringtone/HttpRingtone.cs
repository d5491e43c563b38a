/*
 * Gives ringtone access through the base class, which only needs GetItemInfo to map each
 * HttpRingtoneModel.
 */
using AdHttpCommLibrary.Model;

namespace AdHttpCommLibrary.Communicate.Ringtone
{
    /// <summary>
    /// 手机铃声: 查询、导出、删除
    /// </summary>
    public class HttpRingtone : BaseHttpCommunicate
    {
        public HttpRingtone(string ipAddressPort) : base(ipAddressPort, AdHttpRequestURLManager.Ringtone)
        {
        }

        protected override ItemInfo GetItemInfo(object item)
        {
            HttpRingtoneModel ringtone = item as HttpRingtoneModel;
            // The data field serves as both Id and Path, so a ringtone is identified by that
            // value; no Time is set.
            return ringtone == null ? null : new ItemInfo { Id = ringtone.data, Name = ringtone.displayName, Path = ringtone.data, Size = ringtone.size };
        }
    }
}
