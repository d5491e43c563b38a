/*
 * Keeps unlock keys and passwords for backups in a dictionary indexed by lowercased md5, saved as
 * indented JSON in a file under the application data folder. A single lazily created instance
 * loads that file once, in its constructor. Add and Get then work on the in-memory dictionary, and
 * Save rewrites the whole file after each change. Passwords are stored AES-encrypted and keys as
 * Base64. Get returns a key only when the decrypted stored password equals the caller's.
 */
using ToolsHelper.AESManager;
using iOSBackup.Manifest.Extension;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace iOSBackup.Manifest
{
    public class BackupUnlockKey
    {
        /// <summary>
        /// Lock object guarding the first creation of the instance in the Instance getter.
        /// </summary>
        private static object _lockInit = new object();
        private static BackupUnlockKey _instance;

        private string configPath;
        private Dictionary<string, UnlockKeyMode> Keys;

        private BackupUnlockKey()
        {
            configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "calriVio");
            Directory.CreateDirectory(configPath);
            configPath = Path.Combine(configPath, "backup.keys");
            Load();
        }

        public static BackupUnlockKey Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockInit)
                    {
                        // Checked again inside the lock so that two threads that both passed the
                        // outer check build only one instance.
                        if (_instance == null)
                        {
                            _instance = new BackupUnlockKey();
                        }
                    }
                }
                return _instance;
            }
        }

        private void Load()
        {
            Keys = new Dictionary<string, UnlockKeyMode>();
            // With no file the store starts empty, and nothing is written until the first change.
            if (!File.Exists(configPath))
                return;
            List<UnlockKeyMode> modes = null;
            try
            {
                modes = JsonConvert.DeserializeObject<List<UnlockKeyMode>>(File.ReadAllText(configPath));
            }
            catch (Exception)
            {
                // A file that fails to parse is deleted, and the store starts empty.
                modes = new List<UnlockKeyMode>();
                configPath.FileTryDelete();
            }
            // A file whose JSON is "null" deserializes to null and yields an empty store; keys are
            // lowercased to match the lowercasing in Add and Get.
            Keys = (modes ?? new List<UnlockKeyMode>()).ToDictionary(p => p.md5.ToLower());

        }

        public void Add(string md5, string password, byte[] key)
        {
            // A null key is accepted here, but only a new entry can be created without one.
            if (string.IsNullOrEmpty(md5) || password == null)
                return;
            md5 = md5.ToLower();
            UnlockKeyMode v;
            if (Keys.TryGetValue(md5, out v))
            {
                // For an existing entry, a null key leaves the stored password and key untouched.
                if (key == null)
                    return;
                bool samePassword = password.Equals(AESManage.AESDecrypt(v.password, false));
                v.password = AESManage.AESEncrypt(password, false);
                var unlockKeys = Convert.ToBase64String(key);
                // An unchanged key and password return before Save, so the file is written only
                // when one of them differs.
                if (samePassword && v.unlockKeys.Equals(unlockKeys))
                    return;
                v.unlockKeys = unlockKeys;

            }
            else
            {
                // A new entry without a key stores an empty string, which Get reports as null.
                v = new UnlockKeyMode { md5 = md5, password = AESManage.AESEncrypt(password, false), unlockKeys = key == null ? "" : Convert.ToBase64String(key) };
                Keys[md5] = v;
            }
            Save();
        }

        public byte[] Get(string md5, string password)
        {
            if (string.IsNullOrEmpty(md5) || password == null)
                return null;
            md5 = md5.ToLower();
            UnlockKeyMode v;
            if (!Keys.TryGetValue(md5, out v))
                return null;

            string decryptPassword = AESManage.AESDecrypt(v.password, false);
            if (string.IsNullOrEmpty(decryptPassword))
                return null;
            // Results: null for an unknown md5, an empty decrypted password or no stored key, and
            // an empty array for a wrong password; e.g. stored "abc" with caller "abd" gives
            // byte[0].
            if (!decryptPassword.Equals(password))
                return new byte[0];

            if (string.IsNullOrEmpty(v.unlockKeys))
                return null;
            try
            {
                return Convert.FromBase64String(v.unlockKeys);
            }
            catch (Exception)
            {
                // Invalid Base64 is cleared and saved, so later calls return null without decoding
                // again.
                v.unlockKeys = string.Empty;
                this.Save();
            }
            return null;
        }

        private void Save()
        {
            string jsonConfig = null;
            try
            {
                jsonConfig = JsonConvert.SerializeObject(Keys.Values.ToList(), Formatting.Indented);
            }
            catch { }
            if (string.IsNullOrEmpty(jsonConfig))
                return;
            try
            {
                // Write failures are ignored, so the in-memory change stays even if the file is
                // not updated.
                File.WriteAllText(configPath, jsonConfig, Encoding.UTF8);
            }
            catch { }
        }

        /// <summary>
        /// Newtonsoft honours these attributes, so the JSON uses the short member names "a", "b"
        /// and "c".
        /// </summary>
        [DataContract(Name = "key")]
        class UnlockKeyMode
        {
            [DataMember(Name = "a")]
            public string md5;
            [DataMember(Name = "b")]
            public string password;
            [DataMember(Name = "c")]
            public string unlockKeys = string.Empty;
        }
    }
}
