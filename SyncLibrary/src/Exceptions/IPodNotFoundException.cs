/*
 * The message argument is stored as MessageId, not as Exception.Message, and no parameters are
 * attached.
 */
namespace SyncLibrary.Exceptions
{
    public class IPodNotFoundException : BaseCalrivioTransLibException
    {
        public IPodNotFoundException(string message) : base(message)
        {
            Category = "iPod could not be found";
        }
    }
}
