namespace AdHttpCommLibrary.Communicate.WhatsApp.entity
{
    /// <summary>
    /// 手机 WhatsApp 的一个媒体文件: 消息库中的 id 与其在 iPhone 上的相对路径
    /// </summary>
    public class WhatsAppMediaData
    {
        public int _id { get; set; }
        public string thumb_image { get; set; }
    }

    /// <summary>
    /// 手机 WhatsApp 的联系人 (合并到 iPhone 消息库时传入)
    /// </summary>
    public class WhatsAppContactData
    {
    }

    /// <summary>
    /// 旧版 WhatsApp 的媒体记录 (合并到 iPhone 消息库时传入)
    /// </summary>
    public class OldWhatsAppMediaData
    {
    }
}
