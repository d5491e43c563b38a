using System;

namespace SyncLibrary
{
    /// <summary>
    /// Reads the encrypted values of the library's Config.ini. Their key is not part of this
    /// code, so no value is decrypted: every call fails and GetIniValue reports the value as
    /// unreadable.
    /// </summary>
    public static class DESEncode
    {
        public static string DesDecrypt(string text)
        {
            throw new NotSupportedException("Config.ini values can't be decrypted in this build.");
        }
    }
}
