using System.Collections.Generic;

namespace DeviceRecoverDLL.Html
{
    /// <summary>
    /// One conversation as HtmlCreater writes it; exportPath is the file written for it.
    /// </summary>
    public class WhatsAppChatModel
    {
        public string chat_name { get; set; }
        public List<WhatsAppMessageModel> chat_list { get; set; }
        public string exportPath { get; set; }
    }

    /// <summary>
    /// One bubble of a conversation. Paths (url, videoThumbnailPath) are relative to the export
    /// folder.
    /// </summary>
    public class WhatsAppMessageModel
    {
        public WhatsAppMessageType type { get; set; }
        public bool fromMe { get; set; }
        public string time { get; set; }
        public long MsgDate { get; set; }
        public bool warning { get; set; }
        public string text { get; set; }
        public string url { get; set; }
        public string videoThumbnailPath { get; set; }
        public int videoWidth { get; set; }
        public int videoHeight { get; set; }
        public string docName { get; set; }
        public string docSize { get; set; }
        public string docType { get; set; }
        public string contactName { get; set; }
        public string contactNumber { get; set; }
        public double latitude { get; set; }
        public double longtitude { get; set; }
        public string vcf_time { get; set; }
    }

    public enum WhatsAppMessageType
    {
        text,
        image,
        video,
        circle_video,
        audio,
        apple_vcf,
        apple_music,
        doc,
        contact,
        location,
        link,
        system
    }

    /// <summary>
    /// The document icon kinds of a doc bubble.
    /// </summary>
    public static class WhatsAppDocType
    {
        public const string pdf = "pdf";
        public const string xls = "xls";
        public const string doc = "doc";
        public const string txt = "txt";
        public const string ppt = "ppt";
        public const string generic = "generic";
    }
}
