/*
 * Both constructors set the same category. A call with only msgId binds to the single-argument
 * constructor, while the params one takes any extra values.
 */
namespace SyncLibrary.Exceptions
{
    public class InvalidIPodDriveException : BaseCalrivioTransLibException
    {
        public InvalidIPodDriveException(string msgId) : base(msgId)
        {
            Category = "iPod Not Found";
        }

        public InvalidIPodDriveException(string msgId, params string[] msgParas) : base(msgId,msgParas)
        {
            Category = "iPod Not Found";
        }
    }
}
