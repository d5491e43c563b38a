namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// File format a data type is exported in, as saved in the export settings (".txt", ".vcf" ...).
    /// </summary>
    public enum GenerateEnum
    {
        None,
        Txt,
        Vcf,
        Html,
        Csv,
        PDF,
        Other,
        Outlook
    }
}
