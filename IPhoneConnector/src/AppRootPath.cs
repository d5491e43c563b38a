/*
 * Plain string holders with no logic: one names an app and its artwork and plist paths, the other
 * carries three plist fields.
 */
namespace IPhoneConnector
{
    public class AppRootPath
    {
        public string AppArtwork { get; set; }

        public string AppPlist { get; set; }

        public string AppName { get; set; }
    }

    public class AppPlistInfo
    {
        public string AppleID { get; set; }

        public string PurchaseDate { get; set; }

        public string Copyright { get; set; }
    }

}
