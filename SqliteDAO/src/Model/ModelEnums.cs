namespace SqliteDAO.Model
{
    /// <summary>
    /// Kind of one message attachment (AttachDetailModel.AttachmentMenu).
    /// </summary>
    public enum AttachmentType
    {
        File,
        Picture,
        movie,
        vcf,
        other,
        Image,
        Video,
        Audio,
        VCard,
        WebUrl,
        TypeFile,
        TypeForward
    }

    /// <summary>
    /// Kind of a note attachment, from its type UTI.
    /// </summary>
    public enum NoteAttachmentType
    {
        Image,
        Video,
        MP4,
        Table
    }

    /// <summary>
    /// Direction and outcome of a call (CallHistory.storedata ZORIGINATED/ZANSWERED, Android call types).
    /// </summary>
    public enum CallingFlags
    {
        Incoming,
        OutGoing,
        Missed,
        Answered,
        Rejected,
        Blocked,
        Screened,
        Disconnected,
        InCCMissCall,
        InCCReject,
        InCCCancel,
        InCCReceived,
        OutCCCancel,
        OutCCNoAnswer,
        NoAudioInCome,
        NoCarrierRing
    }

    /// <summary>
    /// Kind of a contact detail row (ABMultiValue property).
    /// </summary>
    public enum ContactContentType
    {
        PhoneNumber = 3,
        Email = 4,
        Address = 5,
        Date = 12,
        IM = 13,
        RelatedName = 23,
        Url = 22
    }

    public enum PhotoType
    {
        Photo,
        Video,
        Other
    }

    public enum AppType
    {
        Document,
        Image,
        Video,
        Audio,
        Other
    }
}

namespace SqliteDAO.Model.AppDataModel
{
    public enum ViberCallingFlags
    {
        Incoming,
        OutGoing,
        Missed
    }
}

namespace SqliteDAO.ModelPropertyMapping
{
    /// <summary>
    /// WhatsApp ZWAMESSAGE.ZMESSAGETYPE codes.
    /// </summary>
    public enum MessageTypeEnum
    {
        Text = 0,
        Image = 1,
        Video = 2,
        Audio = 3,
        Contact = 4,
        Location = 5,
        GroupEvent = 6,
        MassegeTypeExtendTextMessage = 7,
        File = 8,
        Call = 10,
        Sticker = 15
    }
}
