/*
 * Takes just a message key and files it under the category for album art that could not be added.
 */
namespace SyncLibrary.Exceptions
{
    public class NoSupportedArtworkException : BaseCalrivioTransLibException
    {
        public NoSupportedArtworkException(string msgId) : base(msgId)
        {
            Category = "Album art could not be added";
        }
    }
}
