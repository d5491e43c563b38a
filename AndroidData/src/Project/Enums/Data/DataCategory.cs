namespace Project.Enums.Data
{
    /// <summary>
    /// The kinds of data read from or restored to an Android device.
    /// </summary>
    public enum DataCategory
    {
        Apk,
        App,
        Audio,
        Book,
        Calendar,
        CallLog,
        Contact,
        Document,
        Files,
        Photo,
        Ringtone,
        SimContact,
        SmsChat,
        Video,
        Wifi,
        Zip,
    }
}
