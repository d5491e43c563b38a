using System.Windows;

namespace ElsaRo.Utilities
{
    /// <summary>
    /// Texts of the current language: the string resources of the running application; a key
    /// without one is shown as it is.
    /// </summary>
    public static class LanguageResManager
    {
        public static string GetResourceValue(string key)
        {
            string value = Application.Current == null ? null : Application.Current.TryFindResource(key) as string;
            return value ?? key;
        }
    }
}
