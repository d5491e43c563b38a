using System.Runtime.InteropServices;
using System.Text;

namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// The Win32 calls the windows use directly (INI files of the tips).
    /// </summary>
    public static class Win32API
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
    }
}
