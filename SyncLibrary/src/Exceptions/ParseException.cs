/*
 * Keeps the exception thrown while reading the iPod database as InnerException, so its stack and
 * message survive behind the fixed outer Message.
 */
using System;

namespace SyncLibrary.Exceptions
{
    public class ParseException : BaseCalrivioTransLibException
    {
        public ParseException(Exception innerException, string msgId, params string[] msgParas) : base(innerException, msgId, msgParas)
        {
            Category = "Your iPod database could not be read";
        }
    }
}
