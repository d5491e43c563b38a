/*
 * Forwards the key and parameters to the base and sets a category saying the iPod cannot be
 * opened.
 */
namespace SyncLibrary.Exceptions
{
    public class ITunesLockException : BaseCalrivioTransLibException
    {
        public ITunesLockException(string msgId, params string[] msgParas) : base(msgId, msgParas)
        {
            Category = "iPod cannot be opened";
        }
    }
}
