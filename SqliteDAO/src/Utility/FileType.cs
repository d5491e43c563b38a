/*
 * Lists four file kinds; Photo is 0 and so the default value, and unknown is 3.
 */
namespace SqliteDAO.Utility
{
    public enum FileType
    {
        Photo,
        PhotoVideo,
        VoiceMemos,
        unknown
    }
}
