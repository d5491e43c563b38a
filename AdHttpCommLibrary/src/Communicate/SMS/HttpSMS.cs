/*
 * Runs SMS operations. Attachments move as raw bytes on download and as Base64 text on upload.
 * Deletion posts dictionary keys as ids. The two overrides let the base class name and identify
 * both threads and single messages.
 */
using System;
using System.Collections.Generic;
using AdHttpCommLibrary.Model;

namespace AdHttpCommLibrary.Communicate.SMS
{
    /// <summary>
    /// 手机短信会话: 查询、导入、删除、附件上传与下载
    /// </summary>
    public class HttpSMS : BaseHttpCommunicate
    {
        /// <summary>
        /// These action names are used directly instead of entries from AdHttpRequestURLManager.
        /// </summary>
        public const string Attachment = "attachment";
        public const string UploadAttachment = "uploadattachment";

        public HttpSMS(string ipAddressPort) : base(ipAddressPort, AdHttpRequestURLManager.Sms)
        {
        }

        /// <summary>
        /// 下载短信附件 (attachmentUrl 为手机上的附件路径)
        /// </summary>
        public byte[] GetMsgAttachment(string attachmentUrl)
        {
            // A null or empty path returns null without any request.
            if (string.IsNullOrEmpty(attachmentUrl))
            {
                return null;
            }
            return RequestBytes(Attachment, new AdHttpRequestBody { path = attachmentUrl });
        }

        /// <summary>
        /// 上传附件 (part._data 或 PartImagePath 的文件), id 为手机上的附件名
        /// </summary>
        public string UploadSMSAtta(HttpPartModel part, out string id)
        {
            id = null;
            // In-memory bytes win, and the file at PartImagePath is read only when _data is null
            // and the file exists.
            byte[] data = part._data;
            if (data == null && !string.IsNullOrEmpty(part.PartImagePath) && System.IO.File.Exists(part.PartImagePath))
            {
                data = System.IO.File.ReadAllBytes(part.PartImagePath);
            }
            if (data == null)
            {
                return RequestFailed;
            }
            // The Base64 text travels in the path field and grows the payload by a third, so 3
            // bytes become 4 characters and 30 KB becomes about 40 KB.
            id = Request<string>(UploadAttachment, new AdHttpRequestBody { name = part.name, path = Convert.ToBase64String(data) });
            // A null or empty reply counts as failure, and id then holds that reply.
            return string.IsNullOrEmpty(id) ? RequestFailed : Success;
        }

        /// <summary>
        /// 删除会话或短信: 键为 "id:THREAD" (整个会话), "id:SMS" 或 "id:MMS" (一条短信)
        /// </summary>
        public string Delete(Dictionary<string, int> deleteList)
        {
            // Only the keys are sent, and the int values are ignored.
            return DeleteIds(AdHttpRequestURLManager.Delete, new List<string>(deleteList.Keys));
        }

        protected override ItemInfo GetItemInfo(object item)
        {
            HttpThreadsEntity thread = item as HttpThreadsEntity;
            if (thread != null)
            {
                // A thread's int id becomes text, so 12 becomes "12", matching the string ids of
                // single messages.
                return new ItemInfo { Id = thread.id.ToString(), Name = thread.threadsname };
            }
            HttpSMSModel sms = item as HttpSMSModel;
            return sms == null ? null : new ItemInfo { Id = sms._id, Name = sms.address };
        }

        protected override string GetRecordName(object data)
        {
            // Single messages and other objects get an empty name.
            return (data as HttpThreadsEntity)?.threadsname ?? string.Empty;
        }
    }
}
