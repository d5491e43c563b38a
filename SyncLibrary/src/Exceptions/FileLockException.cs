/*
 * Carries key Ex_FileLock and a category saying a file could not be locked.
 */
namespace SyncLibrary.Exceptions
{
    public class FileLockException : BaseCalrivioTransLibException
    {
        public FileLockException() : base("Ex_FileLock")
        {
            Category = "File could not be locked";
        }

    }
}
