namespace SyncLibrary.Exceptions
{
    /// <summary>
    /// 不支持异常
    /// </summary>
    public class UnsupportedArtworkFormatException : BaseCalrivioTransLibException   
    {
        /// <summary>
        /// 不支持异常
        /// </summary>
        /// <param name="msgId">异常编号</param>
        /// <param name="msgParas">参数</param>
        public UnsupportedArtworkFormatException(string msgId, params string[] msgParas) : base(msgId,msgParas)
        {
            // The category is fixed. The message id and format parameters come from the caller.
            Category = "Unsupported Artwork format.";
        }
    }
}
