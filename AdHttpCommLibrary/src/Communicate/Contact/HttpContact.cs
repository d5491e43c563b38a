/*
 * Connects the Contact category to the shared base. It adds batch edit of existing contacts and an
 * avatar upload that returns the id the phone assigns. Contacts are identified by id and named by
 * their display name.
 */
using System.Collections;
using System.Collections.Generic;
using AdHttpCommLibrary.Model;

namespace AdHttpCommLibrary.Communicate.Contact
{
    /// <summary>
    /// 手机联系人: 查询、导入、修改、删除、上传头像
    /// </summary>
    public class HttpContact : BaseHttpCommunicate
    {
        /// <summary>
        /// The action segment for avatar uploads under the contact category.
        /// </summary>
        public const string HeadImage = "headimage";

        public HttpContact(string ipAddressPort) : base(ipAddressPort, AdHttpRequestURLManager.Contact)
        {
        }

        /// <summary>
        /// 修改手机上已有的联系人 (按 id)
        /// </summary>
        public string Edit(List<HttpContactModel> contacts)
        {
            // The list is posted as-is as a JSON array; the reply code is returned trimmed.
            return PostResult(AdHttpRequestURLManager.Edit, contacts);
        }

        /// <summary>
        /// 上传联系人头像, headId 为手机返回的头像 id
        /// </summary>
        public string UploadContatHeadImg(byte[] imageData, out string headId)
        {
            headId = null;
            // headId is null on every failure path, including empty image data.
            if (imageData == null || imageData.Length == 0)
            {
                return RequestFailed;
            }
            // The image goes Base64-encoded in the name field, and the reply is read as a JSON
            // string containing the new id.
            headId = Request<string>(HeadImage, new AdHttpRequestBody { name = System.Convert.ToBase64String(imageData) });
            // An empty or missing id counts as failure even if the HTTP call succeeded.
            return string.IsNullOrEmpty(headId) ? RequestFailed : Success;
        }

        protected override ItemInfo GetItemInfo(object item)
        {
            HttpContactModel contact = item as HttpContactModel;
            // A contact without a display name gets a null Name.
            return contact == null ? null : new ItemInfo { Id = contact.id, Name = contact.displayname?.value };
        }

        protected override string GetRecordName(object data)
        {
            return (data as HttpContactModel)?.displayname?.value ?? string.Empty;
        }
    }
}
