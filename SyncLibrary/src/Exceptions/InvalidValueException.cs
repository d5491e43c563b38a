/*
 * Carries only a message key, with no parameters, under an Invalid Value Specified category.
 */
namespace SyncLibrary.Exceptions
{
    public class InvalidValueException : BaseCalrivioTransLibException
    {
        public InvalidValueException(string msgId) : base(msgId)
        {
            Category = "Invalid Value Specified";
        }
    }
}
