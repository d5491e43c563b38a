using System.Security.Cryptography;
using ToolsHelper.BackupTools;

namespace iOSBackup.DES
{
    /// <summary>
    /// The backup reader's name for ToolsHelper's AES_Tool (CBC, no padding), plus a one-call
    /// decrypt that can strip PKCS#7 padding.
    /// </summary>
    public class AES_CBC : AES_Tool
    {
        public AES_CBC(byte[] key, byte[] iv) : base(key, iv)
        {
        }

        /// <summary>
        /// With removePadding the PKCS#7 padding is checked and cut; a wrong key then throws.
        /// </summary>
        public static byte[] AESDecryptCBC(byte[] data, byte[] key, byte[] iv, bool removePadding)
        {
            using (var aes = new RijndaelManaged { Key = key, IV = iv, Mode = CipherMode.CBC, Padding = removePadding ? PaddingMode.PKCS7 : PaddingMode.None })
            {
                return aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}
