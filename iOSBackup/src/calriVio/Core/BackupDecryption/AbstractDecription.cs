/*
 * Abstract base for iOS backup decryptors. It holds the password, key material, source and target
 * directories, progress counters and a cancel flag. Subclasses must supply password checking,
 * decryption of the whole backup or of a given record list, and manifest database decryption and
 * re-encryption. Progress, completion, cancel, error and message notices go out through events,
 * each raised by a protected On helper that does nothing when no handler is attached.
 * CancelProgress only sets progressBreaked, and nothing here clears it or reads it.
 */
using System;
using System.Collections.Generic;
using iOSBackup.Manifest.Model;

namespace calriVio.Core.BackupDecryption
{
    public abstract class AbstractDecription
    {
        public string Password
        {
            get
            {
                return this.password;
            }
        }

        /// <summary>
        /// Turns a backup path into a Windows-style relative path. Existing backslashes are removed
        /// first, forward slashes become backslashes, and then characters that are invalid in
        /// Windows file names, plus control characters, are dropped. Null or empty input is
        /// returned as is. Example: "a/b\c:d" becomes "a\bcd".
        /// </summary>
        protected string ReplaceSpecialChar(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                //切换路径
                path = path.Replace("\\", "");
                // This must come after the backslash removal; swapping the two would strip the
                // separators just created.
                path = path.Replace("/", @"\");
                //路径中的特殊字符替换成“”
                path = path.Replace(":", "");
                path = path.Replace("*", "");
                path = path.Replace("?", "");
                path = path.Replace("\"", "");
                path = path.Replace("<", "");
                path = path.Replace(">", "");
                path = path.Replace("|", "");
                // These escapes are single control characters (bell, backspace and so on), not a
                // backslash followed by a letter.
                path = path.Replace("\a", "");
                path = path.Replace("\b", "");
                path = path.Replace("\f", "");
                path = path.Replace("\n", "");
                path = path.Replace("\r", "");
                path = path.Replace("\t", "");
                path = path.Replace("\v", "");
                path = path.Replace("\0", "");
            }

            return path;
        }

        public delegate void ProgressDetailHandle(int currentFile, int totalFiles);

        public delegate void ProgressCancelHandle();

        public delegate string FileNotFoundHandle(string fileID);

        public delegate void ProgressCompletedHandle();

        public delegate void ProgressMessageHandle(string message);

        public delegate void ProgressErrorhandle();

        public event ProgressMessageHandle ProgressMessageEvent;

        public event ProgressDetailHandle ProgressDetailEvent;

        public event ProgressCompletedHandle ProgressCompletedEvent;

        public event ProgressCancelHandle ProgressCancelEvent;

        public event ProgressErrorhandle ProgressErrorEvent;

        public event FileNotFoundHandle FileNotFoundEvent;

        public abstract bool VerifyPassword(string password);

        public abstract void DoDecription();

        public abstract void DoDecription(List<MBFileRecord> FileRecords);

        public abstract void DecryptManifestDB(string sourcePath, string targPath);

        public abstract void EncryptManifestDB(string sourcePath, string targPath);

        //parameters
        public byte[] dKey;

        public string targetDir = "";

        protected string backupFileDir = "";

        protected string password = "";

        //manifest.plist dic
        protected Dictionary<string, object> manifestDic;

        //total number of the backup files
        protected int totalFiles;

        protected int currentFile;

        protected bool progressBreaked;

        public byte[] keys;

        public bool isOverTenVersion;

        public List<string> CompareFileKeys = new List<string>();

        /// <summary>
        /// Compares two arrays byte by byte. It returns false if either array is null, including
        /// when both are, and true for two empty arrays.
        /// </summary>
        protected bool CompareBytes(byte[] b1, byte[] b2)
        {
            if (b1 == null || b2 == null)
                return false;

            if (b1.Length != b2.Length)
                return false;

            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only sets the flag and raises no event; cancellation takes effect only where the flag is
        /// read.
        /// </summary>
        public void CancelProgress()
        {
            progressBreaked = true;
        }

        protected void OnProgressDetailEvent(int currentfile, int totalfiles)
        {
            if (ProgressDetailEvent != null)
            {
                ProgressDetailEvent(currentfile, totalfiles);
            }
        }

        protected void OnProgressCancelEvent()
        {
            if (ProgressCancelEvent != null)
            {
                ProgressCancelEvent();
            }
        }

        protected void OnProgressCompletedEvent()
        {
            if (ProgressCompletedEvent != null)
            {
                ProgressCompletedEvent();
            }
        }

        protected void OnProgressMessageEvent(string message)
        {
            if (ProgressMessageEvent != null)
            {
                ProgressMessageEvent(message);
            }
        }

        protected void OnProgressErrorEvent()
        {
            if (ProgressErrorEvent != null)
            {
                ProgressErrorEvent();
            }
        }

        /// <summary>
        /// Lets a handler supply a replacement for a missing file ID. With several handlers
        /// attached, only the last one's return value is kept; with none attached, the result is
        /// null.
        /// </summary>
        protected string OnFileNotFound(string fileID)
        {
            if (FileNotFoundEvent != null)
            {
                return FileNotFoundEvent(fileID);
            }

            return null;
        }

    }
}
