namespace SyncLibrary.Exceptions
{
    /// <summary>
    /// Exception class for an unsupported iPod
    /// </summary>
    public class UnsupportedIPodException : BaseCalrivioTransLibException
    {
        /// <summary>
        /// Constructor for the Unsupported iPod exception
        /// </summary>
        /// <param name="msgId">Message id of the exception</param>
        public UnsupportedIPodException(string msgId, params string[] msgParas) : base(msgId,msgParas)
        {
            // The category is fixed. The caller supplies the message id and optional format
            // parameters.
            Category = "iPod not fully supported";
        }
    }
}
