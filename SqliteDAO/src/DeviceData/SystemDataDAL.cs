using System;
using System.Collections.Generic;
using SqliteDAO.Interface;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// The system database a SystemDataDAL copies.
    /// </summary>
    public enum SystemTypeEnum
    {
        kvs,
        itunesstore2,
        accounts3
    }

    /// <summary>
    /// System databases of a backup (key-value store, iTunes Store, accounts), copied whole from a
    /// source backup (CloneDataBaseTables); the manifest members of AbstractData do the rest.
    /// </summary>
    public class SystemDataDAL : BackupDataDAL
    {
        public SystemTypeEnum systemOperation = SystemTypeEnum.kvs;

        public SystemDataDAL(Version iOSVersion) : base(iOSVersion)
        {
        }

        protected override DBTypeEnum DBType { get { return DBTypeEnum.System; } }

        protected override string GetDBKeyName(Version version, string backupPath)
        {
            switch (systemOperation)
            {
                case SystemTypeEnum.itunesstore2:
                    // HomeDomain-Library/com.apple.itunesstored/itunesstored2.sqlitedb
                    return CreateManifestFileKey("HomeDomain-Library/com.apple.itunesstored/itunesstored2.sqlitedb").ToLower();
                case SystemTypeEnum.accounts3:
                    return CreateManifestFileKey("HomeDomain-Library/Accounts/Accounts3.sqlite").ToLower();
                default:
                    return CreateManifestFileKey("HomeDomain-Library/SyncedPreferences/com.apple.kvs/kvs.sqlitedb").ToLower();
            }
        }

        protected override Dictionary<string, string> TransferTables
        {
            get { return null; }
        }
    }
}
