using System;

namespace ToolsHelper.Tool
{
    /// <summary>
    /// The backups a transfer works on (source and target), shared by every step of it.
    /// </summary>
    public class InfoHelpSingle
    {
        private static InfoHelpSingle _instence;

        public static InfoHelpSingle CreateInstence()
        {
            if (_instence == null)
                _instence = new InfoHelpSingle();
            return _instence;
        }

        public string SourceBackupPath { get; set; }
        public string TargetBackupPath { get; set; }
        public Version SourceiOSVersion { get; set; }
        public Version TargetIOSVersion { get; set; }
        /// <summary>
        /// The decrypted copy of an encrypted source backup, read in place of SourceBackupPath.
        /// </summary>
        public string SourceBackupEncrypted { get; set; }
        public bool IsSourceBackupEncrypted { get; set; }
        public bool IsiCloudBackup { get; set; }
        public bool IsiCloud9Backup { get; set; }
        /// <summary>The source backup's product type, lower case (e.g. "iphone10,3").</summary>
        public string IOSFamily { get; set; }
    }
}
