/*
 * Reads the tag-length-value keybag blob from a backup manifest, derives a key from the password,
 * and unwraps the password-protected class keys so that per-file keys can be unwrapped later. The
 * constructor runs Parse, which separates top-level attributes from per-class entries.
 * UnlockBackupKeybagWithPasscode fills unwrappedKeys, so UnwrapKeyForClass returns null for every
 * class until an unlock has run. CancelProgress may be called from another thread; it sets a
 * volatile flag that Pbkdf2 polls.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using ToolsHelper.BackupTools;

namespace iOSBackup.DES
{
    /// <summary>
    /// The backup keybag of Manifest.plist (BackupKeyBag): its class keys are wrapped (RFC 3394)
    /// under a key derived from the backup password, PBKDF2-SHA256 (DPSL, DPIC) then PBKDF2-SHA1
    /// (SALT, ITER).
    /// </summary>
    public class Keybag
    {
        /// <summary>
        /// Bit in a class entry's WRAP value that marks its key as wrapped under the password key.
        /// </summary>
        private const int WRAP_PASSCODE = 2;

        /// <summary>
        /// Top-level keybag fields seen before the second UUID, such as SALT, ITER, DPSL and DPIC.
        /// </summary>
        private readonly Dictionary<string, byte[]> attrs = new Dictionary<string, byte[]>();
        /// <summary>
        /// Maps a class number, taken from CLAS, to that entry's tags. An entry without a CLAS tag
        /// is never added.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, byte[]>> classKeys = new Dictionary<int, Dictionary<string, byte[]>>();
        /// <summary>
        /// Cleared at the start of each unlock and filled only by the unlock.
        /// </summary>
        private readonly Dictionary<int, byte[]> unwrappedKeys = new Dictionary<int, byte[]>();
        private volatile bool cancel;

        public byte[] ManifestKey { get; private set; }

        /// <summary>
        /// If a key is missing, ManifestKey stays null or the keybag stays empty. The "as" cast
        /// also leaves ManifestKey null when the value is not a byte array.
        /// </summary>
        public Keybag(Dictionary<string, object> manifest)
        {
            object value;
            if (manifest.TryGetValue("ManifestKey", out value))
                ManifestKey = value as byte[];
            if (manifest.TryGetValue("BackupKeyBag", out value) && value is byte[])
                Parse((byte[])value);
        }

        private void Parse(byte[] data)
        {
            Dictionary<string, byte[]> current = null;
            // Each record is a 4-byte ASCII tag, a 4-byte big-endian length, then that many value
            // bytes, and the loop stops when fewer than 8 bytes remain. For example, an ITER
            // record with length 4 moves pos forward by 12. A length that runs past the end of
            // data makes Array.Copy throw.
            for (int pos = 0; pos + 8 <= data.Length;)
            {
                string tag = Encoding.ASCII.GetString(data, pos, 4);
                int length = BigEndianBitConverter.ToInt32(data, pos + 4);
                byte[] value = new byte[length];
                Array.Copy(data, pos + 8, value, 0, length);
                pos += 8 + length;
                // The first UUID belongs to the keybag itself and goes into attrs. Each later UUID
                // starts a new entry, and every tag after it belongs to that entry.
                if (tag == "UUID" && attrs.ContainsKey("UUID"))
                {
                    // Each later UUID opens a class key entry.
                    current = new Dictionary<string, byte[]>();
                }
                if (current != null)
                {
                    current[tag] = value;
                    // A repeated class number replaces the earlier entry.
                    if (tag == "CLAS")
                        classKeys[BigEndianBitConverter.ToInt32(value, 0)] = current;
                }
                else
                {
                    attrs[tag] = value;
                }
            }
        }

        /// <summary>
        /// Unwraps every password-wrapped class key. dKey is the derived password key: a given one
        /// is used as it is (skipping the slow derivation); on success it holds the key, on failure
        /// it is cleared.
        /// </summary>
        public bool UnlockBackupKeybagWithPasscode(string password, ref byte[] dKey)
        {
            cancel = false;
            byte[] passcodeKey = dKey;
            // Only a 32-byte dKey is treated as already derived; any other value is derived again.
            if (passcodeKey == null || passcodeKey.Length != 32)
            {
                passcodeKey = Encoding.UTF8.GetBytes(password);
                byte[] dpsl;
                // Without DPSL the SHA-256 stage is skipped and the UTF-8 password bytes are used
                // directly as the HMAC-SHA1 key. A missing SALT or ITER throws
                // KeyNotFoundException.
                if (attrs.TryGetValue("DPSL", out dpsl))
                {
                    passcodeKey = Pbkdf2(new HMACSHA256(passcodeKey), dpsl, (int)BigEndianBitConverter.ToUInt32(attrs["DPIC"], 0), 32);
                    // Pbkdf2 returns null only when cancelled.
                    if (passcodeKey == null)
                        return false;
                }
                passcodeKey = Pbkdf2(new HMACSHA1(passcodeKey), attrs["SALT"], (int)BigEndianBitConverter.ToUInt32(attrs["ITER"], 0), 32);
                if (passcodeKey == null)
                    return false;
            }
            unwrappedKeys.Clear();
            foreach (var item in classKeys)
            {
                byte[] wrap, wpky;
                if (!item.Value.TryGetValue("WPKY", out wpky) || !item.Value.TryGetValue("WRAP", out wrap))
                    continue;
                // Entries without the passcode bit are skipped, so their classes stay locked.
                if ((BigEndianBitConverter.ToInt32(wrap, 0) & WRAP_PASSCODE) == 0)
                    continue;
                byte[] key = AESUnwrap(passcodeKey, wpky);
                // A failed unwrap means the derived key is wrong. Keys unwrapped before this one
                // stay in unwrappedKeys.
                if (key == null)
                {
                    dKey = null;
                    return false;
                }
                unwrappedKeys[item.Key] = key;
            }
            dKey = passcodeKey;
            // The result is false when no entry carried the passcode bit, even though the key is
            // returned.
            return unwrappedKeys.Count > 0;
        }

        /// <summary>
        /// The file or database key wrapped under class key cls; null when that class is locked or
        /// the key does not unwrap.
        /// </summary>
        public byte[] UnwrapKeyForClass(int cls, byte[] wrappedKey)
        {
            byte[] classKey;
            if (!unwrappedKeys.TryGetValue(cls, out classKey))
                return null;
            return AESUnwrap(classKey, wrappedKey);
        }

        /// <summary>
        /// Stops a running key derivation; the unlock then fails.
        /// </summary>
        public void CancelProgress()
        {
            cancel = true;
        }

        /// <summary>
        /// Each output block is the HMAC of the salt followed by the big-endian block index, XORed
        /// with iterations-1 chained HMACs, and the result is cut to length. With SHA-1 and length
        /// 32, block 1 gives 20 bytes and block 2 gives 12. The HMAC is disposed here.
        /// </summary>
        private byte[] Pbkdf2(HMAC hmac, byte[] salt, int iterations, int length)
        {
            using (hmac)
            {
                int hashLength = hmac.HashSize / 8;
                byte[] result = new byte[length];
                for (int block = 1, offset = 0; offset < length; block++, offset += hashLength)
                {
                    byte[] input = new byte[salt.Length + 4];
                    Array.Copy(salt, input, salt.Length);
                    input[salt.Length] = (byte)(block >> 24);
                    input[salt.Length + 1] = (byte)(block >> 16);
                    input[salt.Length + 2] = (byte)(block >> 8);
                    input[salt.Length + 3] = (byte)block;
                    byte[] u = hmac.ComputeHash(input);
                    byte[] t = (byte[])u.Clone();
                    for (int i = 1; i < iterations; i++)
                    {
                        // The cancel flag is checked only once every 4096 iterations, which keeps
                        // the inner loop cheap.
                        if (cancel && (i & 0xFFF) == 0)
                            return null;
                        u = hmac.ComputeHash(u);
                        for (int j = 0; j < t.Length; j++)
                            t[j] ^= u[j];
                    }
                    Array.Copy(t, 0, result, offset, Math.Min(hashLength, length - offset));
                }
                return result;
            }
        }

        /// <summary>
        /// RFC 3394 key unwrap; null when the integrity check fails.
        /// </summary>
        private static byte[] AESUnwrap(byte[] kek, byte[] wrapped)
        {
            // Needs the 8-byte check value plus at least two 8-byte blocks. For example, a 40-byte
            // input gives n = 4 and a 32-byte key.
            if (kek == null || wrapped == null || wrapped.Length < 24 || wrapped.Length % 8 != 0)
                return null;
            int n = wrapped.Length / 8 - 1;
            byte[] a = new byte[8];
            Array.Copy(wrapped, a, 8);
            byte[][] r = new byte[n][];
            for (int i = 0; i < n; i++)
            {
                r[i] = new byte[8];
                Array.Copy(wrapped, 8 * (i + 1), r[i], 0, 8);
            }
            using (var aes = new RijndaelManaged { Key = kek, Mode = CipherMode.ECB, Padding = PaddingMode.None })
            using (var decryptor = aes.CreateDecryptor())
            {
                byte[] block = new byte[16];
                // Runs six passes over the blocks in reverse order, XORing the counter t = n*j+i
                // into A as a 64-bit big-endian value. For example, n = 4, j = 5, i = 4 gives t =
                // 24.
                for (int j = 5; j >= 0; j--)
                {
                    for (int i = n; i >= 1; i--)
                    {
                        long t = (long)n * j + i;
                        Array.Copy(a, block, 8);
                        for (int k = 0; k < 8; k++)
                            block[7 - k] ^= (byte)(t >> (8 * k));
                        Array.Copy(r[i - 1], 0, block, 8, 8);
                        // ECB without padding on a single 16-byte block is a raw AES block
                        // decryption.
                        byte[] b = decryptor.TransformFinalBlock(block, 0, 16);
                        Array.Copy(b, a, 8);
                        Array.Copy(b, 8, r[i - 1], 0, 8);
                    }
                }
            }
            // All eight bytes of A must equal the standard initial value 0xA6; any other value
            // means the key or the data is wrong.
            for (int k = 0; k < 8; k++)
            {
                if (a[k] != 0xA6)
                    return null;
            }
            byte[] result = new byte[8 * n];
            for (int i = 0; i < n; i++)
                Array.Copy(r[i], 0, result, 8 * i, 8);
            return result;
        }
    }
}
