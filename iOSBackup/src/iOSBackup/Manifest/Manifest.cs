/*
 * Defines a fixed manifest domain name and key string for WhatsApp's shared app group.
 */
namespace iOSBackup.Manifest
{
    public static class ManifestDomainName
    {
        public static string WhatsApp { get => "AppDomainGroup-group.net.whatsapp.WhatsApp.shared"; }
    }

    public static class ManifestKeyName
    {
        public static string WhatsApp = "7c7fba66680ef796b916b067077cc246adacf01d";
    }
}
