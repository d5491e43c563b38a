/*
 * Reports a failed SQLite step under one category. The two constructors differ only in whether
 * extra message parameters are given, and a bare msgId binds to the first.
 */
namespace SyncLibrary.Exceptions
{

    public class SQLiteOperationException : BaseCalrivioTransLibException
    {
        /// <summary>
        /// Constructor for the SQLiteOperationException class
        /// </summary>
        public SQLiteOperationException(string msgId) : base(msgId)
        {
            Category = "SQLite operation failed";
        }

        public SQLiteOperationException(string msgId, params string[] msgParas) : base(msgId, msgParas)
        {
            Category = "SQLite operation failed";
        }
    }

}
