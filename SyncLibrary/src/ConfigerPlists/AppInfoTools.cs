// SyncLibrary's app icons of an iOS device (its callers name it
// CalrivioPodLib.ConfigerPlists.AppInfoTools): read through the device's SpringBoard service
// between OpenAppSpringBoard and CloseAppSpringBoard.
namespace SyncLibrary.ConfigerPlists
{
    public class AppInfoTools
    {
        private readonly IPod ipod;

        public AppInfoTools(IPod ipod)
        {
            this.ipod = ipod;
        }

        public bool OpenAppSpringBoard()
        {
            return ipod.iPhoneObject.InitAppIconSpringBoard();
        }

        /// <summary>The PNG of the app's icon.</summary>
        public byte[] GetAppIconData(string appKey)
        {
            return ipod.iPhoneObject.GetAppIconDatas(appKey);
        }

        public void CloseAppSpringBoard()
        {
            ipod.iPhoneObject.CloseAppIconconnect();
        }
    }
}
