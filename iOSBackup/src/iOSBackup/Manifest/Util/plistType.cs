namespace iOSBackup.Manifest.Util
{
    /// <summary>
    /// Specifies plist format type for model writing
    /// </summary>
    public enum plistType
    {
        /// <summary>
        /// Auto detect - model is read as binary plist.
        /// </summary>
        Auto,
        /// <summary>
        /// Binary plist format
        /// </summary>
        Binary,
        /// <summary>
        /// XML plist format
        /// </summary>
        Xml
    }
}
