/*
 * Holds a file's SHA1 bytes plus two flags, IsCreateHash and IsFile, which both default to true.
 */
using iOSBackup.DES;
using iOSBackup.Manifest.Extension;
using ToolsHelper.Plist;

namespace iOSBackup.Manifest
{
    public class FileByteParameter
    {
        public byte[] SHA1 { get; set; } = null;
        public bool IsCreateHash { get; set; } = true;
        public bool IsFile { get; set; } = true;
    }
}
