/*
 * Passes the caller's message key and parameters through and labels the failure as iPod database
 * hash generation.
 */
namespace SyncLibrary.Exceptions
{
    public class HashGenerationException : BaseCalrivioTransLibException
    {
        public HashGenerationException(string msgID, params string[] msgParas) : base(msgID, msgParas)
        {
            Category = "iPod database hash generation failed";
        }
    }
}
