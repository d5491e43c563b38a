/*
 * Picks the backup manifest domain holding Voice Memos data by version: major version 18 and later
 * use the shared app group domain, and earlier versions use MediaDomain.
 */
namespace SqliteDAO.Utility
{
    /// <summary>
    /// 备份文件域名
    /// 备份文件的域名会随着不同的iOS版本对应不同应用有变化
    /// </summary>
    public static class ManifestDomainName
    {
        public static string VoiceMemo(System.Version version)
        {
            if (version.Major >= 18)
            {
                return "AppDomainGroup-group.com.apple.VoiceMemos.shared";
            }
            else
            {
                return "MediaDomain";
            }
        }
    }
}
