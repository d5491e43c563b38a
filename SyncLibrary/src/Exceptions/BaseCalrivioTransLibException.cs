/*
 * Base for the library's exceptions. It carries a message key and its parameters for later lookup,
 * plus a Category text that each subclass overwrites after this constructor runs.
 */
using System;

namespace SyncLibrary.Exceptions
{
    public class BaseCalrivioTransLibException : Exception
    {
        private string _messageId;

        private string[] _msgParas;

        private string _category;

        public string MessageId
        {
            get { return _messageId; }
            set { _messageId = value; }
        }

        public string[] MsgParas
        {
            get { return _msgParas; }
            set { _msgParas = value; }
        }
        /// <summary>
        /// Passes nothing to Exception, so Message is the framework's default text and callers
        /// should read MessageId and MsgParas. With no extra arguments, msgParas is an empty array.
        /// </summary>
        public BaseCalrivioTransLibException(string messageId, params string[] msgParas)
        {
            _category = "SyncLibrary Exception";
            _messageId = messageId;
            this._msgParas = msgParas;
        }

        /// <summary>
        /// Here Message is the fixed class name, while innerException keeps the original failure.
        /// </summary>
        public BaseCalrivioTransLibException(Exception innerException, string messageId, params string[] msgParas)
            : base("BaseCalrivioTransLibException", innerException)
        {
            _category = "SyncLibrary Exception";
            _messageId = messageId;
            this._msgParas = msgParas;
        }

        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }
    }
}
