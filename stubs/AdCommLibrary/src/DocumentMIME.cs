// Stands in for AdCommLibrary.Enum.DocumentMIME of the absent AdCommLibrary: the kind of a phone
// file, sent by the companion app in HttpDocumentModel.parentName when it lists all files.
namespace AdCommLibrary.Enum
{
    public enum DocumentMIME
    {
        BOOK,
        AUDIO,
        VIDEO,
        PICTURE,
        OTHER,
        COMPRESSED
    }
}
