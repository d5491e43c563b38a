/*
 * Holds contact records exactly as the phone app sends them, so renaming a property, even a
 * spelling such as lable, would break the match with the JSON. Single values use HttpStringValues
 * and repeatable ones use lists of HttpLableValues. Each value row carries its own dataid and
 * isdelete flag.
 */
using System.Collections.Generic;

namespace AdHttpCommLibrary.Model
{
    /// <summary>
    /// 联系人(手机端JSON字段名)
    /// </summary>
    public class HttpContactModel
    {
        public string id { get; set; }
        public string rowContactId { get; set; }
        public bool isImage { get; set; }
        public byte[] contactPhoto { get; set; }
        public HttpStringValues headImage { get; set; }
        public HttpStringValues displayname { get; set; }
        public HttpStringValues nickname { get; set; }
        public HttpStringValues note { get; set; }
        public HttpStringValues companyName { get; set; }
        public HttpStringValues companyJob { get; set; }
        public List<HttpLableValues> phoneData { get; set; }
        public List<HttpLableValues> emailData { get; set; }
        public List<HttpLableValues> imData { get; set; }
        public List<HttpLableValues> addressData { get; set; }
        public List<HttpLableValues> relationData { get; set; }
        public List<HttpLableValues> eventData { get; set; }
        /// <summary>
        /// Websites carry no label, unlike the other repeatable fields.
        /// </summary>
        public List<HttpStringValues> websiteData { get; set; }
    }

    public class HttpStringValues
    {
        public int dataid { get; set; }
        public bool isdelete { get; set; }
        public string value { get; set; }
    }

    public class HttpLableValues
    {
        /// <summary>
        /// dataid and isdelete work per row, so one entry of a list can be marked without touching
        /// the others.
        /// </summary>
        public int dataid { get; set; }
        public bool isdelete { get; set; }
        public string lable { get; set; }
        public string labletype { get; set; }
        public string value { get; set; }
    }
}
