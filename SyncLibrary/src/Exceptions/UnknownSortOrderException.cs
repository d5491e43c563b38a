namespace SyncLibrary.Exceptions
{
    /// <summary>
    /// The playlist's Sort Order value cannot be interpreted.
    /// </summary>
    public class UnknownSortOrderException : BaseCalrivioTransLibException
    {
        /// <summary>
        /// Initializes a new instance of the UnknownSortOrderException class
        /// </summary>
        /// <param name="msgId"></param>
        public UnknownSortOrderException(string msgId, params string[] msgParas) : base(msgId,msgParas)
        {
            // The category is fixed. The message id and parameters come from the caller.
            Category = "The playlist's Sort Order value is not supported";
        }
    }
}
