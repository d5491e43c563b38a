/*
 * Handles backups whose Manifest.plist carries AuthData and whose files are stored as
 * .mdinfo/.mddata pairs. VerifyPassword derives a key from the password with PBKDF2, decrypts
 * AuthData, and accepts the password when a SHA-1 of the first 32 decrypted bytes matches the next
 * 20. Those 32 bytes, kept in auth_key, are what Decrypt_Blob uses to unwrap each file's own key
 * for both metadata and data. DoDecription only validates and counts .mdinfo files for progress,
 * while the ExtractSingleFile methods do the actual writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using iOSBackup.Manifest.Extension;
using iOSBackup.Manifest.Model;
using ToolsHelper.Plist;
using iOSBackup.DES;
using ToolsHelper.BackupTools;

namespace calriVio.Core.BackupDecryption
{
    public class DecriptionBelow4 : AbstractDecription
    {
        /// <summary>
        /// The .mdinfo files in the top level of backupFileDir, found once and kept after the first
        /// non-empty scan.
        /// </summary>
        private List<FileInfo> fileList;

        /// <summary>
        /// Filled by VerifyPassword and used by Decrypt_Blob as the key that unwraps each blob's
        /// own key.
        /// </summary>
        private byte[] auth_key = new byte[32];

        public DecriptionBelow4(string backupDirPath) : base()
        {
            backupFileDir = backupDirPath;
            // Reads Manifest.plist only if it exists; otherwise manifestDic stays null and
            // VerifyPassword returns false.
            GetManifest();
        }

        public override void DecryptManifestDB(string sourcePath, string targPath)
        {
            //this method no used.
        }

        public override bool VerifyPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
                return false;
            bool isPasswordCorrect = false;
            // Only an encrypted manifest with AuthData can verify; an unencrypted backup always
            // gets false.
            if (manifestDic != null && manifestDic.ContainsKey("IsEncrypted") && Convert.ToBoolean(manifestDic["IsEncrypted"]) && manifestDic.ContainsKey("AuthData"))
            {
                // AuthData layout: an 8-byte salt, a 16-byte IV, then ciphertext. A 104-byte
                // AuthData leaves 80 bytes of ciphertext.
                byte[] AuthData = (byte[])manifestDic["AuthData"];
                byte[] salt = new byte[8];
                Array.Copy(AuthData, 0, salt, 0, 8);
                byte[] iv = new byte[16];
                Array.Copy(AuthData, 8, iv, 0, 16);

                // PBKDF2 with the default HMAC-SHA1, 2000 iterations and a 32-byte output.
                Rfc2898DeriveBytes rfc2898 = new Rfc2898DeriveBytes(password, salt, 2000);
                byte[] key = rfc2898.GetBytes(32);

                int encypLength = AuthData.Length - 8 - 16;

                byte[] encyptData = new byte[encypLength];
                Array.Copy(AuthData, 8 + 16, encyptData, 0, encypLength);
                byte[] decyptData = null;
                try
                {
                    decyptData = AES_CBC.AESDecryptCBC(encyptData, key, iv, false);
                }
                catch (Exception)
                {
                    this.password = "";
                    return false;
                }
                // The decrypted data must hold at least 52 bytes (a 32-byte key and a 20-byte
                // hash), or Array.Copy throws outside the try. auth_key is overwritten before the
                // check, so a failed attempt replaces an earlier key.
                Array.Copy(decyptData, 0, auth_key, 0, 32);

                var sha1 = SHA1.Create();
                var compHash = sha1.ComputeHash(auth_key);

                byte[] sha1Data = new byte[20];
                Array.Copy(decyptData, 32, sha1Data, 0, 20);

                if (CompareBytes(compHash, sha1Data))
                {
                    isPasswordCorrect = true;
                }
            }

            if (isPasswordCorrect)
            {
                this.password = password;
                return true;
            }
            else
            {
                this.password = "";
                return false;
            }
        }

        /// <summary>
        /// Each branch ends with the completion event; detail events are sent only while not
        /// cancelled, and no file is written here.
        /// </summary>
        public override void DoDecription()
        {
            if (this.CheckBasicInfo())
            {
                if (this.CheckAllFileInfo())
                {
                    this.totalFiles = fileList.Count();
                    foreach (FileInfo item in fileList)
                    {
                        this.currentFile++;
                        if (!this.progressBreaked)
                            this.OnProgressDetailEvent(this.currentFile, this.totalFiles);
                    }
                    this.OnProgressCompletedEvent();
                }
                else
                {
                    OnProgressCompletedEvent();
                }
            }
            else
                this.OnProgressCompletedEvent();
        }

        public override void DoDecription(List<iOSBackup.Manifest.Model.MBFileRecord> FileRecords)
        {
            //this method no used.
        }

        /// <summary>
        /// Delegates to the private overload, which writes only when the metadata plist has a Path.
        /// </summary>
        public void DecryptSingleFile(string sourePath, string targetPath)
        {
            FileInfo info = new FileInfo(sourePath);
            if (info != null)
            {
                ExtractSingleFile(info, targetPath);
            }
        }

        /// <summary>
        /// Reads the .mdinfo plist, decrypts its Metadata blob when IsEncrypted is true, and parses
        /// it to get Path. It then decrypts the .mddata file with the same name and writes it to
        /// targetPath.
        /// </summary>
        public void ExtractSingleFile(string sourcePath, string targetPath)
        {
            string mddataPath = Path.ChangeExtension(sourcePath, ".mddata");

            Dictionary<string, object> dic = (Dictionary<string, object>)PListReadWrite.readPlist(sourcePath);
            byte[] encyptData = null;
            if (dic != null)
            {
                if (dic.ContainsKey("Metadata"))
                    encyptData = (byte[])dic["Metadata"];
                if (dic.ContainsKey("IsEncrypted") && (bool)dic["IsEncrypted"])
                    encyptData = Decrypt_Blob(encyptData, auth_key);
            }
            Dictionary<string, object> dicfileInfo = (Dictionary<string, object>)PListReadWrite.readPlist(encyptData);

            // A missing .mddata file makes ReadAllBytes throw to the caller.
            var fileData = File.ReadAllBytes(mddataPath);
            if (dic != null && dic.ContainsKey("IsEncrypted") && (bool)dic["IsEncrypted"])
                fileData = Decrypt_Blob(fileData, auth_key);
            if (dicfileInfo != null && dicfileInfo.ContainsKey("Path"))
            {
                var fileRealPath = dicfileInfo["Path"].ToString(); //Library/LockoutState
                // The folder for the record's Path under targetDir is created, with errors
                // ignored, although the data goes to targetPath.
                string dir = Path.Combine(targetDir, Path.GetDirectoryName(fileRealPath));
                if (!Directory.Exists(dir))
                {
                    try
                    {
                        Directory.CreateDirectory(dir);
                    }
                    catch
                    {
                    }
                }
                fileRealPath = ReplaceSpecialChar(fileRealPath);
                File.WriteAllBytes(targetPath, fileData);
            }
        }

        /// <summary>
        /// Same steps as the public overload, without creating folders, and it also requires
        /// non-null data before writing.
        /// </summary>
        private void ExtractSingleFile(FileInfo fileinfo, string targetPath)
        {
            string sourcePath = fileinfo.FullName; // 098/0983d81b5d74b38b9f26a1ff1653ea5eb4de9b4f.mdinfo
            string mddataPath = Path.ChangeExtension(fileinfo.FullName, ".mddata");

            Dictionary<string, object> dic = (Dictionary<string, object>)PListReadWrite.readPlist(sourcePath);
            byte[] encyptData = null;
            if (dic != null)
            {
                if (dic.ContainsKey("Metadata"))
                    encyptData = (byte[])dic["Metadata"];
                if (dic.ContainsKey("IsEncrypted") && (bool)dic["IsEncrypted"])
                    encyptData = Decrypt_Blob(encyptData, auth_key);
            }
            Dictionary<string, object> dicfileInfo = (Dictionary<string, object>)PListReadWrite.readPlist(encyptData);

            var fileData = File.ReadAllBytes(mddataPath);
            if (dic != null && dic.ContainsKey("IsEncrypted") && (bool)dic["IsEncrypted"])
                fileData = Decrypt_Blob(fileData, auth_key);
            if (fileData != null && dicfileInfo != null && dicfileInfo.ContainsKey("Path"))
            {
                File.WriteAllBytes(targetPath, fileData);
            }
        }

        /// <summary>
        /// True when at least one .mdinfo file exists; the scan runs only while fileList is still
        /// empty.
        /// </summary>
        private bool CheckAllFileInfo()
        {
            if (fileList == null || fileList.Count < 1)
            {
                DirectoryInfo dir = new DirectoryInfo(backupFileDir);
                if (dir != null)
                {
                    var infoFiles = dir.GetFiles("*.mdinfo");
                    if (infoFiles != null && infoFiles.Count() > 0)
                    {
                        fileList = infoFiles.ToList();
                    }
                }
            }
            if (fileList != null && fileList.Count() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires a manifest, a non-empty password (VerifyPassword empties it on failure) and a
        /// target folder that exists or can be created.
        /// </summary>
        private bool CheckBasicInfo()
        {
            if (manifestDic == null)
                return false;
            if (string.IsNullOrEmpty(password))
                return false;
            if (string.IsNullOrEmpty(this.targetDir))
                return false;
            if (!Directory.Exists(this.targetDir))
            {
                try
                {
                    Directory.CreateDirectory(this.targetDir);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning("Create directory exception:" + ex.Message);
                    return false;
                }
            }
            return true;
        }

        private void GetManifest()
        {
            if (string.IsNullOrEmpty(backupFileDir))
                return;
            string mandifestPath = Path.Combine(backupFileDir, "Manifest.plist");
            if (File.Exists(mandifestPath))
            {
                manifestDic = (Dictionary<string, object>)PListReadWrite.readPlist(mandifestPath);
            }
        }

        /// <summary>
        /// Blob layout: 2-byte type, 2-byte big-endian size, 16-byte IV, a 48-byte wrapped key
        /// decrypted with auth_key and that IV (its first 32 bytes are the data key), then
        /// ciphertext. A 1092-byte blob holds 1024 bytes of ciphertext.
        /// </summary>
        private byte[] Decrypt_Blob(byte[] blob, byte[] auth_key)
        {
            byte[] blobType = new byte[2];
            Array.Copy(blob, 0, blobType, 0, 2);
            BigEndianBitConverter.ToUInt16(blobType, 0);

            byte[] blob_size = new byte[2];
            Array.Copy(blob, 2, blob_size, 0, 2);

            UInt16 size = BigEndianBitConverter.ToUInt16(blob_size, 0);

            byte[] iv = new byte[16];
            Array.Copy(blob, 2 + 2, iv, 0, 16);

            byte[] blobKey = new byte[3 * 16];
            Array.Copy(blob, 2 + 2 + 16, blobKey, 0, 3 * 16);
            byte[] keyArray = AES_CBC.AESDecryptCBC(blobKey, auth_key, iv, false);

            byte[] key = new byte[32];
            Array.Copy(keyArray, 0, key, 0, 32);

            int encyptLength = blob.Length - 2 - 2 - 16 - 3 * 16;
            byte[] encyptBytes = new byte[encyptLength];
            Array.Copy(blob, 2 + 2 + 16 + 3 * 16, encyptBytes, 0, encyptLength);

            // The data is decrypted with the same IV that unwrapped the key.
            return AES_CBC.AESDecryptCBC(encyptBytes, key, iv, true);
        }

        public override void EncryptManifestDB(string sourcePath, string targPath)
        {

        }
    }
}
