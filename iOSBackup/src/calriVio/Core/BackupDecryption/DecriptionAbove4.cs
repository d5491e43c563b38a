/*
 * Decrypts and encrypts the files of a backup whose keys come from a Keybag built from
 * Manifest.plist. The constructor loads the plist and builds the keybag. VerifyPassword unlocks
 * that keybag with the password, using a cache of derived keys keyed by the MD5 of Manifest.db,
 * and keeps the password only on success. Key unwrapping later goes through the same Keybag
 * instance, so verification comes first. DecryptManifestDB and EncryptManifestDB transform
 * Manifest.db with the unwrapped manifest key. DoDecription(list) maps each record to a source and
 * target path, and ExtractSingleFileTotargetFile unwraps that record's key, decrypts the file and
 * trims padding, while the progressBreaked flag set by CancelProgress stops the loop.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using ToolsHelper.BackupTools;
using iOSBackup.DES;
using iOSBackup.Manifest;
using iOSBackup.Manifest.Util;
using iOSBackup.Manifest.Extension;

namespace calriVio.Core.BackupDecryption
{
    public class DecriptionAbove4 : AbstractDecription
    {
        /// <summary>
        /// The keybag parsed from Manifest.plist; it is used for the password check, the manifest
        /// key and every per-file key unwrap.
        /// </summary>
        private Keybag kb;

        public DecriptionAbove4(string backupDirPath)
        {
            this.backupFileDir = backupDirPath;
            string path = Path.Combine(backupFileDir, "Manifest.plist");
            // A null plist result throws before any Keybag is built, so a constructed instance
            // always has kb set.
            manifestDic = (Dictionary<string, object>)ToolsHelper.Plist.PListReadWrite.readPlist(path);
            if (manifestDic == null)
                throw new NullReferenceException("manifestDic");
            kb = new Keybag(manifestDic);
            // Starts CompareFileKeys as an empty list.
            this.CreateCompareKeys();
        }

        /// <summary>
        /// Returns true only when the keybag unlocks; this.password keeps the password on success
        /// and becomes "" on failure or exception.
        /// </summary>
        public override bool VerifyPassword(string password)
        {
            bool isUnlocked = false;
            if (string.IsNullOrEmpty(password))
                return false;

            bool cacheFound = false;
            // The cache key is the MD5 of this backup's Manifest.db, so a cached derived key is
            // tied to one database and one password.
            string hashString = iOSBackup.Manifest.ManifestDB.GetMD5(Path.Combine(this.backupFileDir, "Manifest.db"));
            // A null result means there is no cache entry, while an empty array is a stored entry
            // that makes the method return false at once without trying the keybag.
            byte[] dkey = iOSBackup.Manifest.BackupUnlockKey.Instance.Get(hashString, password);
            if (dkey != null)
            {
                if (dkey.Length == 0)
                {
                    return false;
                }
                // The cached key is handed to the unlock call through the ref argument, and that
                // call can replace dKey.
                this.dKey = dkey;
                cacheFound = true;
            }

            try
            {
                isUnlocked = this.kb.UnlockBackupKeybagWithPasscode(password, ref this.dKey);
                // If the attempt seeded with a cached key fails, the unlock is tried once more and
                // cacheFound is cleared, so a key obtained on the retry is written back to the
                // cache.
                if (!isUnlocked & cacheFound)
                {
                    isUnlocked = this.kb.UnlockBackupKeybagWithPasscode(password, ref this.dKey);
                    cacheFound = false;
                }
                // Only a fresh, successful, uncancelled unlock is cached; the copy keeps the
                // cached entry from sharing the dKey array.
                if (!this.progressBreaked && isUnlocked && !cacheFound)
                {
                    byte[] tmpkey = new byte[this.dKey.Length];
                    System.Array.Copy(this.dKey, tmpkey, tmpkey.Length);
                    iOSBackup.Manifest.BackupUnlockKey.Instance.Add(hashString, password, tmpkey);
                }
            }
            catch (Exception ex)
            {
                // Any exception from unlocking is logged and counted as a wrong password.
                System.Diagnostics.Trace.TraceWarning("verify backup password ex:" + ex.Message);
                isUnlocked = false;
            }

            this.password = isUnlocked ? password : "";
            return isUnlocked;
        }

        /// <summary>
        /// Throws FileNotFoundException for a missing source; otherwise the target is deleted and
        /// recreated before any decryption.
        /// </summary>
        public override void DecryptManifestDB(string sourcePath, string targPath)
        {
            if (!System.IO.File.Exists(sourcePath))
            {
                throw new FileNotFoundException(sourcePath);
            }
            byte[] manifestKey = this.kb.ManifestKey;
            iOSBackup.Manifest.Extension.FileExtension.FileTryDelete(targPath);
            using (FileStream sourceStream = System.IO.File.OpenRead(sourcePath))
            {
                using (FileStream targetStream = System.IO.File.Create(targPath))
                {
                    AES_CBC cipher = null;
                    if (manifestKey != null && this.kb != null)
                    {
                        // ManifestKey holds a 4-byte little-endian protection class followed by
                        // the wrapped key; for a 44-byte value the class comes from bytes 0–3 and
                        // the wrapped key is 40 bytes.
                        int wrappedKeyLength = manifestKey.Length - 4;
                        byte[] clskey = new byte[wrappedKeyLength];
                        Array.Copy(manifestKey, 4, clskey, 0, wrappedKeyLength);
                        byte[] cls = new byte[4];
                        Array.Copy(manifestKey, 0, cls, 0, cls.Length);
                        int cls_int = LittleEndianBitConverter.ToInt32(cls, 0);
                        byte[] dKey = this.kb.UnwrapKeyForClass(cls_int, clskey);
                        // If unwrapping fails, the method returns and the newly created target
                        // stays empty.
                        if (dKey == null || dKey.Length == 0)
                        {
                            return;
                        }
                        cipher = new AES_CBC(dKey, AES_CBC.ZERO_IV);
                    }
                    byte[] decrypted = null;
                    while (true)
                    {
                        // The buffer is the full stream length, so one Read normally takes the
                        // whole file, the next returns 0 and ends the loop, and decrypted holds
                        // the last output chunk.
                        byte[] buffer = new byte[sourceStream.Length];
                        int bytesRead = sourceStream.Read(buffer, 0, buffer.Length);
                        if (bytesRead <= 0)
                        {
                            break;
                        }
                        // With no manifest key, cipher stays null and the source is copied
                        // unchanged.
                        if (cipher != null)
                        {
                            decrypted = cipher.DecryptCBC(buffer, bytesRead);
                            buffer = decrypted;
                        }
                        if (buffer != null && buffer.Length != 0)
                        {
                            targetStream.Write(buffer, 0, buffer.Length);
                            targetStream.Flush();
                        }
                    }
                    // Padding removal: the last byte n is the pad length, and when the final n
                    // bytes all equal n and n is below 17 the target is cut by n. For example, a
                    // 4096-byte result ending in 04 04 04 04 leaves 4092 bytes.
                    if (cipher != null && decrypted != null && decrypted.Length != 0)
                    {
                        byte lastByte = decrypted[decrypted.Length - 1];
                        int paddingLength = lastByte;
                        // Requires at least n+1 bytes so the copy start index is not negative.
                        if (decrypted.Length >= paddingLength + 1)
                        {
                            byte[] compArray = new byte[paddingLength];
                            Array.Copy(decrypted, decrypted.Length - paddingLength, compArray, 0, paddingLength);
                            byte[] targtArray = new byte[paddingLength];
                            for (int i = 0; i < paddingLength; i++)
                            {
                                targtArray[i] = lastByte;
                            }
                            if (paddingLength < 17 && this.CompareBytes(compArray, targtArray))
                            {
                                targetStream.SetLength(decrypted.Length - paddingLength);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors DecryptManifestDB with EncryptCBC and no padding step; a missing source makes
        /// File.OpenRead throw FileNotFoundException after the target has already been deleted.
        /// </summary>
        public override void EncryptManifestDB(string sourcePath, string targPath)
        {
            byte[] manifestKey = this.kb.ManifestKey;
            iOSBackup.Manifest.Extension.FileExtension.FileTryDelete(targPath);
            using (FileStream sourceStream = System.IO.File.OpenRead(sourcePath))
            {
                using (FileStream targetStream = System.IO.File.Create(targPath))
                {
                    AES_CBC cipher = null;
                    if (manifestKey != null && this.kb != null)
                    {
                        // Same layout as in decryption: a 4-byte class and then the wrapped key.
                        int wrappedKeyLength = manifestKey.Length - 4;
                        byte[] clskey = new byte[wrappedKeyLength];
                        Array.Copy(manifestKey, 4, clskey, 0, wrappedKeyLength);
                        byte[] cls = new byte[4];
                        Array.Copy(manifestKey, 0, cls, 0, cls.Length);
                        int cls_int = LittleEndianBitConverter.ToInt32(cls, 0);
                        byte[] dKey = this.kb.UnwrapKeyForClass(cls_int, clskey);
                        if (dKey == null || dKey.Length == 0)
                        {
                            // An unwrap failure returns and leaves an empty target.
                            return;
                        }
                        cipher = new AES_CBC(dKey, AES_CBC.ZERO_IV);
                    }
                    byte[] encrypted = null;
                    while (true)
                    {
                        byte[] buffer = new byte[sourceStream.Length];
                        int bytesRead = sourceStream.Read(buffer, 0, buffer.Length);
                        if (bytesRead <= 0)
                        {
                            break;
                        }
                        if (cipher != null)
                        {
                            encrypted = cipher.EncryptCBC(buffer, bytesRead);
                            buffer = encrypted;
                        }
                        if (buffer != null && buffer.Length != 0)
                        {
                            targetStream.Write(buffer, 0, buffer.Length);
                            targetStream.Flush();
                        }
                    }
                }
            }
        }

        public override void DoDecription()
        {
            // Only the record-list overload is supported here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// decrypt all file records
        /// </summary>
        public override void DoDecription(List<iOSBackup.Manifest.Model.MBFileRecord> FileRecords)
        {
            // The target root is created first. The counters are reset so progress events report
            // 1..totalFiles for this run.
            Directory.CreateDirectory(targetDir);
            currentFile = 0;
            totalFiles = FileRecords.Count;
            foreach (var record in FileRecords)
            {
                // Cancellation is checked before each record, so a record already started
                // finishes; the completion event fires after a break as well.
                if (progressBreaked)
                {
                    System.Diagnostics.Trace.TraceInformation("Stop unlock backup files.");
                    break;
                }
                DecryptSignleRecord(record, targetDir);
                this.currentFile++;
                OnProgressDetailEvent(currentFile, totalFiles);
            }
            OnProgressCompletedEvent();
        }

        public void DecryptSignleRecord(iOSBackup.Manifest.Model.MBFileRecord item, string targetDir)
        {
            string sourePath;
            string targetPath;
            // With isOverTenVersion, files sit in a subfolder named by the first two characters of
            // the key, so key "ab12…" maps to backupDir/ab/ab12…; otherwise the layout is flat. A
            // key shorter than two characters makes Substring throw.
            if (this.isOverTenVersion)
            {
                sourePath = Path.Combine(backupFileDir, item.key.Substring(0, 2), item.key);
                targetPath = Path.Combine(targetDir, item.key.Substring(0, 2), item.key);
                // Only the nested layout needs a subfolder; the flat layout writes directly into
                // targetDir, which DoDecription creates.
                Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
            }
            else
            {
                sourePath = Path.Combine(backupFileDir, item.key);
                targetPath = Path.Combine(targetDir, item.key);
            }
            if (!System.IO.File.Exists(sourePath)) //source file not found
            {
                // OnFileNotFound may supply another source path; a null, empty or nonexistent path
                // skips the record without error.
                sourePath = OnFileNotFound(item.key);
                if (string.IsNullOrEmpty(sourePath) || !System.IO.File.Exists(sourePath))
                    return;
            }

            // An existing target is never overwritten here, so a rerun skips records already
            // extracted; DecryptSingleFile with isCover is the overwriting path.
            if (System.IO.File.Exists(targetPath))
                return;

            this.ExtractSingleFileTotargetFile(item, sourePath, targetPath);
        }

        /// <summary>
        /// Decrypts one file of the backup to targetPath; an existing target is replaced only with
        /// isCover.
        /// </summary>
        public void DecryptSingleFile(iOSBackup.Manifest.Model.MBFileRecord record, string sourcePath, string targetPath, bool isCover)
        {
            if (!isCover && System.IO.File.Exists(targetPath))
                return;
            this.ExtractSingleFileTotargetFile(record, sourcePath, targetPath);
        }

        /// <summary>
        /// Returns silently for a missing source. Exceptions are logged through Trace and
        /// swallowed, and the target is deleted unless the copy reached its end.
        /// </summary>
        public void ExtractSingleFileTotargetFile(iOSBackup.Manifest.Model.MBFileRecord record, string sourcePath, string targetPath)
        {
            if (!System.IO.File.Exists(sourcePath))
                return;
            bool deleteTarget = true;
            try
            {
                // The share mode lets other handles keep reading or writing the source while it is
                // decrypted.
                using (FileStream input_stream = new FileStream(sourcePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    using (FileStream fileStream = System.IO.File.Create(targetPath))
                    {
                        AES_CBC cipher = null;
                        // The record key's first 4 bytes are skipped, and the class comes from
                        // record.ProtectionClass; a null Encryption_Key means a plain copy.
                        if (record.Encryption_Key != null && this.kb != null)
                        {
                            int wrappedKeyLength = record.Encryption_Key.Length - 4;
                            byte[] clskey = new byte[wrappedKeyLength];
                            Array.Copy(record.Encryption_Key, 4, clskey, 0, wrappedKeyLength);
                            byte[] dKey = this.kb.UnwrapKeyForClass(record.ProtectionClass, clskey);
                            if (dKey == null || dKey.Length == 0)
                            {
                                // This leaves deleteTarget true, so the empty target is deleted by
                                // the cleanup below.
                                throw new InvalidDataException("file key unwrap failed");
                            }
                            cipher = new AES_CBC(dKey, AES_CBC.ZERO_IV);
                        }
                        byte[] decrypted = null;
                        while (true)
                        {
                            byte[] buffer = new byte[input_stream.Length];
                            int bytesRead = 0;
                            // A Read exception is handled as end of input, so the loop ends
                            // normally and the output written so far is kept rather than deleted.
                            try
                            {
                                bytesRead = input_stream.Read(buffer, 0, buffer.Length);
                            }
                            catch
                            {
                                bytesRead = 0;
                            }
                            if (bytesRead <= 0)
                            {
                                break;
                            }
                            if (cipher != null)
                            {
                                decrypted = cipher.DecryptCBC(buffer, bytesRead);
                                buffer = decrypted;
                            }
                            if (buffer != null && buffer.Length != 0)
                            {
                                fileStream.Write(buffer, 0, buffer.Length);
                                fileStream.Flush();
                            }
                        }
                        // Same trimming rule as in DecryptManifestDB: a last byte n below 17 that
                        // repeats n times shortens the file by n.
                        if (cipher != null && decrypted != null && decrypted.Length != 0)
                        {
                            byte lastByte = decrypted[decrypted.Length - 1];
                            int paddingLength = lastByte;
                            if (decrypted.Length >= paddingLength + 1)
                            {
                                byte[] compArray = new byte[paddingLength];
                                System.Array.Copy(decrypted, decrypted.Length - paddingLength, compArray, 0, paddingLength);
                                byte[] targtArray = new byte[paddingLength];
                                for (int i = 0; i < paddingLength; i++)
                                {
                                    targtArray[i] = lastByte;
                                }
                                if (paddingLength < 17 && this.CompareBytes(compArray, targtArray))
                                {
                                    fileStream.SetLength(decrypted.Length - paddingLength);
                                }
                            }
                        }
                        // Reached only when the copy finishes; any exception leaves deleteTarget true and
                        // the partial target is deleted.
                        deleteTarget = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The paths are logged with the message to identify which record failed.
                System.Diagnostics.Trace.TraceInformation("Extract source path:" + sourcePath);
                System.Diagnostics.Trace.TraceInformation("Extract target path:" + targetPath);
                System.Diagnostics.Trace.TraceInformation("ExtractSingleFileTotargetFile file exception:" + ex.Message);
            }
            if (deleteTarget)
                iOSBackup.Manifest.Extension.FileExtension.FileTryDelete(targetPath);
        }

        /// <summary>
        /// Decrypts with AES_Tool only when keys is exactly 32 bytes; otherwise it copies. No
        /// padding is trimmed, and errors are logged and swallowed without deleting the target.
        /// </summary>
        private void DecryptSignMediaFile(string sourcePath, string targetPath)
        {
            if (!System.IO.File.Exists(sourcePath))
                return;
            try
            {
                using (FileStream input_stream = new FileStream(sourcePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    using (FileStream output_stream = System.IO.File.Create(targetPath))
                    {
                        AES_Tool cipher = null;
                        if (keys != null && keys.Length == 32)
                        {
                            cipher = new AES_Tool(keys, AES_Tool.ZERO_IV);
                        }
                        byte[] decrypted = null;
                        bool isContinue = false;
                        while (true)
                        {
                            byte[] buffer = new byte[input_stream.Length];
                            // The chunk size follows the file size: over 500 KB reads 500 KB
                            // chunks, 100–500 KB reads 200 KB, and up to 100 KB reads 20 KB. A 300
                            // KB file is read as 200 KB, then 100 KB.
                            if (input_stream.Length > 1024 * 500)
                                buffer = new byte[1024 * 500];
                            else if (input_stream.Length <= 1024 * 500 && input_stream.Length > 1024 * 100)
                                buffer = new byte[1024 * 200];
                            else if (input_stream.Length <= 1024 * 100)
                            {
                                isContinue = true;
                                buffer = new byte[1024 * 20];
                            }
                            int curLength = 0;
                            try
                            {
                                curLength = input_stream.Read(buffer, 0, buffer.Length);
                            }
                            catch
                            {
                                // A Read exception ends the loop like end of input.
                                curLength = 0;
                            }
                            if (curLength <= 0)
                            {
                                break;
                            }
                            if (cipher != null)
                            {
                                decrypted = cipher.DecryptCBC(buffer, curLength);
                                if (isContinue == true)
                                {
                                    buffer = decrypted;
                                }
                                else
                                    buffer = decrypted;
                            }
                            if (buffer != null && buffer.Length != 0)
                            {
                                output_stream.Write(buffer, 0, buffer.Length);
                                output_stream.Flush();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceInformation("Extract source path:" + sourcePath);
                System.Diagnostics.Trace.TraceInformation("Extract target path:" + targetPath);
                System.Diagnostics.Trace.TraceInformation("ExtractSingleFileTotargetFile file exception:" + ex.Message);
            }
        }

        private void CreateCompareKeys()
        {
            this.CompareFileKeys = new List<string>();
        }

        public void CancelProgress()
        {
            // The flag stops the DoDecription loop and keeps VerifyPassword from caching; the
            // keybag is told to cancel too, if one exists.
            this.progressBreaked = true;
            this.kb?.CancelProgress();
        }

    }
}
