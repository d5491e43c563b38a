// Stands in for the absent EncryptMgrDLL library (locked-note tools). Only what SqliteDAO calls:
// finding the unlocked copy of a locked note attachment.
using System.IO;

namespace EncryptMgrDLL
{
    public static class LockNoteTools
    {
        /// <summary>
        /// Unlocked attachments are kept in an "UnLock" folder beside the locked file, under the
        /// same name. Returns that path, or "" when there is no unlocked copy.
        /// </summary>
        public static string FindUnLockAttach(string sourcePath)
        {
            if (string.IsNullOrEmpty(sourcePath))
            {
                return "";
            }
            string unLockPath = Path.Combine(Path.Combine(Path.GetDirectoryName(sourcePath), "UnLock"), Path.GetFileName(sourcePath));
            return File.Exists(unLockPath) ? unLockPath : "";
        }
    }
}
