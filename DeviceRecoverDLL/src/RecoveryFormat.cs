namespace DeviceRecoverDLL.RecoveryDevice
{
    /// <summary>
    /// 恢复格式: export file formats, and the ways data is written into a target backup
    /// </summary>
    public enum RecoveryFormat
    {
        HTML,
        TEXT,
        PDF,
        CSV,
        CSV_Google,
        CSV_Outlook,
        VCF,
        ICS,
        Data,
        Merge,
        Clone,
        CTDevice,
        AndroidToDevice
    }
}
