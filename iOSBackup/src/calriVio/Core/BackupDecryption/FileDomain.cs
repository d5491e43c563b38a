/*
 * Gives each backup domain a fixed integer from 0 to 10, so cast values map back to the same name.
 */
using System;

namespace calriVio.Core.BackupDecryption
{
    public enum FileDomain
    {
        AppDomain = 0,
        CameraRollDomain = 1,
        DatabaseDomain = 2,
        HomeDomain = 3,
        KeychainDomain = 4,
        ManagedPreferencesDomain = 5,
        MediaDomain = 6,
        MobileDeviceDomain = 7,
        RootDomain = 8,
        SystemPreferencesDomain = 9,
        WirelessDomain = 10,
    }
}
