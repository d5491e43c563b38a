namespace SyncLibrary.Exceptions
{
    /// <summary>
    /// 加载资源异常
    /// </summary>
    public class ResourceLoadException : BaseCalrivioTransLibException
    {
        /// <summary>
        /// 加载资源异常
        /// </summary>
        /// <param name="msgID">异常编号</param>
        /// <param name="msgParas">参数</param>
        public ResourceLoadException(string msgID, params string[] msgParas)
            : base(msgID, msgParas)
        {
            // Same category text as iTunesNotSupport. Use the type or the message id to
            // distinguish them.
            this.Category = "Not support itunes version";
        }
    }
}
