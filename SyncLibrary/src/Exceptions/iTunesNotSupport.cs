namespace SyncLibrary.Exceptions
{
    /// <summary>
    /// 不支持的iTunes异常
    /// </summary>
    public class iTunesNotSupport : BaseCalrivioTransLibException
    {
        /// <summary>
        /// iTunes不支持异常
        /// </summary>
        /// <param name="msgID">异常编号</param>
        /// <param name="msgParas">参数</param>
        public iTunesNotSupport(string msgID, params string[] msgParas)
			: base(msgID,msgParas)
        {
            // This category text is identical to ResourceLoadException's, so the category alone
            // cannot tell the two apart.
            this.Category = "Not support itunes version";
        }
    }
}
