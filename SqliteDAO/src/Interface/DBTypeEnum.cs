namespace SqliteDAO.Interface
{
    /// <summary>
    /// The databases of a backup, as keys of the working-copy cache (DataCachesSingle).
    /// </summary>
    public enum DBTypeEnum
    {
        SMS,
        Contact,
        ContactImage,
        CallHistory,
        Calendar,
        Calendar20_DB,
        Reminder,
        Notes,
        NotesLow,
        Note,
        Note_New,
        SafariHistory,
        Bookmark,
        VoiceMail,
        VoiceMemos,
        WhatsApp,
        Viber,
        Line,
        Kik,
        iBook,
        Camera,
        System
    }
}
