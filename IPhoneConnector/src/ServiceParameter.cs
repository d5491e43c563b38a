namespace IPhoneConnector
{
    /// <summary>
    /// iCloud services whose state the lockdown domain ServiceParameter.iCloudService holds.
    /// </summary>
    public enum ServiceType
    {
        Contacts,
        Calendars,
        Bookmarks,
        Notes
    }

    public static class ServiceParameter
    {
        /// <summary>
        /// Lockdown domain with one dictionary per ServiceType; its "Sources" list is not empty
        /// while the service syncs with iCloud.
        /// </summary>
        public const string iCloudService = "com.apple.mobile.data_sync";
    }
}
