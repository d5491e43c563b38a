using System.Collections.Generic;
using System.IO;
using calriVio.Core.BackupDecryption;
using iOSBackup.Manifest;
using iOSBackup.Manifest.Model;
using ToolsHelper.BackupTools;

namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// The file index of an encrypted backup being unlocked: decrypts the backup's Manifest.db
    /// into the unlock folder and lists the files to decrypt from it (Manifest.mbdb, of older
    /// backups, is not encrypted and is read as it is).
    /// </summary>
    public class ManifestTool
    {
        private static ManifestTool instence;

        public string BackupPath { get; set; }
        public string UnlockPath { get; set; }

        public static ManifestTool CreateInstence()
        {
            return instence ?? (instence = new ManifestTool());
        }

        public void DecryptManifestDB(string unlockPath, AbstractDecription decription)
        {
            string source = Path.Combine(BackupPath, ManifestDB.DBName);
            if (File.Exists(source))
            {
                decription.DecryptManifestDB(source, Path.Combine(unlockPath, ManifestDB.DBName));
            }
        }

        public List<MBFileRecord> GetUnlockFileKeys()
        {
            if (File.Exists(Path.Combine(UnlockPath, ManifestDB.DBName)))
            {
                return new ManifestDB(BackupPath, UnlockPath, (source, target) => target).QueryRecords();
            }
            return mbdb.ReadMBDB(BackupPath);
        }
    }
}
