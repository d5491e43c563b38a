/*
 * Wraps one RijndaelManaged instance built from the caller's key and IV and runs whole buffers
 * through CBC encryption or decryption with no padding. Input length must therefore already be a
 * multiple of the 16-byte block size, and the leng argument is ignored.
 */
using System.Security.Cryptography;

namespace ToolsHelper.BackupTools
{
    public class AES_Tool
    {
         public static byte[] ZERO_IV = new byte[16];
        private RijndaelManaged aes_global;

        public AES_Tool(byte[] key, byte[] iv)
        {
            aes_global = new RijndaelManaged();
            aes_global.Key = key;
            aes_global.IV = iv;
        }

        public byte[] EncryptCBC(byte[] bsFile, int leng = 0)
        {
            aes_global.Mode = CipherMode.CBC;
            aes_global.Padding = PaddingMode.None;

            // Each call builds a fresh encryptor from the current Key and IV, so one call's output
            // does not chain into the next call.
            return aes_global.CreateEncryptor().TransformFinalBlock(bsFile, 0, bsFile.Length);
        }

        public byte[] DecryptCBC(byte[] bsFile, int leng = 0)
        {
            aes_global.Mode = CipherMode.CBC;
            aes_global.Padding = PaddingMode.None;

            return aes_global.CreateDecryptor().TransformFinalBlock(bsFile, 0, bsFile.Length);
        }
    }
}
