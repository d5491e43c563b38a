/*
 * Names three file-type mask values; the enum has no modifier, so it is internal to its assembly.
 */
using calriVio.Core.BackupDecryption;
using iOSBackup.Manifest.Model;
using iOSBackup.Manifest.Util;
using System.Data.SQLite;

namespace iOSBackup.Manifest.Model
{
    enum MASK_TYPE
    {
        MASK_SYMBOLIC_LINK = 40960,
        MASK_REGULAR_FILE = 32768,
        MASK_DIRECTORY = 16384
    }

}
