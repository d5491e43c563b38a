using System;
using System.Security.Cryptography;
using System.Text;

namespace ToolsHelper.AESManager
{
    /// <summary>
    /// Protects small strings kept in local settings (cached passwords, flags). The key is the
    /// system's data protection key of the current user, or of the machine when isMachine is set,
    /// so no key stands in the program.
    /// </summary>
    public static class AESManage
    {
        public static string AESEncrypt(string plainText, bool isMachine)
        {
            if (plainText == null)
                return null;
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, isMachine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// The plain text, or "" when the value was not made by AESEncrypt with the same scope.
        /// </summary>
        public static string AESDecrypt(string cipherText, bool isMachine)
        {
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(cipherText), null, isMachine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
