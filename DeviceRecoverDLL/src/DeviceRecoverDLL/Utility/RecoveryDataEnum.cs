namespace DeviceRecoverDLL.Utility
{
    /// <summary>
    /// 恢复数据类型; attachment values also name their export folders
    /// </summary>
    public enum RecoveryDataEnum
    {
        Message,
        MessageAttach,
        Contact,
        Note,
        NoteAttach,
        Call,
        Calendar,
        VoiceMail,
        SafariHistory,
        Photos,
        PhotosVideo,
        Thumbnail,
        WhatsApp,
        WhatsAppAttach,
        Line,
        LineAttach
    }
}
