/*
 * Chooses the playlist sync class for a device. It returns null when the device is null, or when
 * it is neither air-sync nor iOS.
 */
using System;
using IPhoneConnector;

namespace SyncLibrary.Parsers.SyncPlaylist
{
    public class SyncPlaylistFactory
    {
        public static ISyncPlaylistToCDB GetSyncInstance(IPhone _iPod)
        {
            if (null != _iPod) {
                // The air-sync check runs first, so an air-sync device always gets the above-iOS-5
                // class, whatever its version.
                if (_iPod.DeviceInfo.IsAirSync)
                {
                    return new SyncPlaylistToCDB_AboveIOS5(_iPod);
                }

                if (_iPod.DeviceInfo.IsIosDevice)
                {
                    // DeviceInfo.Version must parse as a System.Version, with at least major and
                    // minor parts. For example, "3.1.3" selects the below-iOS-4 class and "4.3"
                    // selects the below-iOS-5 class.
                    if (new Version(_iPod.DeviceInfo.Version) < new Version("4.0"))
                    {
                        return new SnycPlaylistToCDB_BelowIOS4(_iPod);
                    }
                    return new SyncPlaylistToCDB_BelowIOS5(_iPod);
                }
            }
            return null;
        }
    }
}
