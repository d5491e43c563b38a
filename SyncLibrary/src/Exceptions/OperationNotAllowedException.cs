/*
 * Both constructors set the same category. A call with only msgId picks the first one, which
 * leaves MsgParas an empty array.
 */
namespace SyncLibrary.Exceptions
{
    public class OperationNotAllowedException : BaseCalrivioTransLibException
    {
        public OperationNotAllowedException(string msgId) : base(msgId)
        {
            Category = "Operation not allowed";
        }

        public OperationNotAllowedException(string msgId, params string[] msgParas) : base(msgId,msgParas)
        {
            Category = "Operation not allowed";
        }
    }
}
