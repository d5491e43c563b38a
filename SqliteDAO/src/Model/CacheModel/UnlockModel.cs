/*
 * Holds source and result backup paths, a list of MBFileRecord entries, an untyped Decription
 * object and a password, with no logic.
 */
using iOSBackup.Manifest.Model;
using System.Collections.Generic;

namespace SqliteDAO.Model.CacheModel
{
    public class UnlockModel
    {
        public string UnlockBackupPath { get; set; }

        public string UnlockedBackupPath { get; set; }

        public List<MBFileRecord> FileRecords { get; set; }

        public object Decription { get; set; }

        public string BackupPassword { get; set; }
    }
}
