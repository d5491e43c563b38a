// Stands in for the absent calriVio.DB library: the parsed WhatsApp chat records that a
// ChatSessionModel may carry as its OriginalData. Only the members DeviceRecoverDLL reads.
using System.Collections.Generic;

namespace calriVio.DB.WhatsApp.Model
{
    public enum MessageType
    {
        Text,
        Image,
        Video,
        Audio,
        Contact,
        Location_Live,
        Document,
        System,
        Link,
        CircleVideo,
        Thumbnail_Image,
        Thumbnail_Video,
        Thumbnail_Contact,
        Thumbnail_Location
    }

    public class WAChat
    {
        public List<WAMessage> Messages { get; set; } = new List<WAMessage>();
    }

    public class WAMessage
    {
        public WAMessageiOSData iOSData { get; set; }
        public MessageType MessageType { get; set; }
        public string Text { get; set; }
        public WAMedia Media { get; set; }
    }

    /// <summary>
    /// The message's row in ChatStorage.sqlite.
    /// </summary>
    public class WAMessageiOSData
    {
        public int Z_PK { get; set; }
    }

    public class WAMedia
    {
        public string MediaName { get; set; }
        public string MediaCaption { get; set; }
        public string MediaUrl { get; set; }
        public string MimeType { get; set; }
        public long FileSize { get; set; }
        public string VCardName { get; set; }
        public string VCardString { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
