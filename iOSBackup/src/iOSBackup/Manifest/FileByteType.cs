using iOSBackup.Manifest.Model;

namespace iOSBackup.Manifest
{
    /// <summary>
    /// Kinds of content found in a backup, numbered from 0.
    /// </summary>
    public enum FileByteType
    {
        /// <summary>
        /// 短信
        /// </summary>
        Message = 0,
        /// <summary>
        /// 语音邮件
        /// </summary>
        VoiceMail = 1,
        /// <summary>
        /// 备忘录
        /// </summary>
        Note = 2,
        /// <summary>
        /// 录音备忘录
        /// </summary>
        VoiceMemo = 3,

        /// <summary>
        /// Whatsapp
        /// </summary>
        WhatsApp = 4
    }
}
