namespace ToolsHelper.AESManager
{
    /// <summary>
    /// Protects the registration data kept in the settings plist (code, time): AESManage with the
    /// machine's key, so every user of this computer reads the same registration.
    /// </summary>
    public static class BaseAES
    {
        public static string EncryptData(string plainText)
        {
            return AESManage.AESEncrypt(plainText, true);
        }

        /// <summary>
        /// The plain text, or "" when the value was not made by EncryptData on this machine.
        /// </summary>
        public static string DecryptData(string cipherText)
        {
            return AESManage.AESDecrypt(cipherText, true);
        }
    }
}
