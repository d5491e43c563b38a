using System.IO;

namespace Handy.Extensions
{
    /// <summary>
    /// Short forms of the string and path calls used across Handy.
    /// </summary>
    public static class StringExtension
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string ExtFormat(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static string ExtPathCombine(this string path, params string[] paths)
        {
            var parts = new string[paths.Length + 1];
            parts[0] = path;
            paths.CopyTo(parts, 1);
            return Path.Combine(parts);
        }

        /// <summary>
        /// true when no file stands at the path afterwards (deleted, or never there)
        /// </summary>
        public static bool ExtTryDeleteFile(this string filePath)
        {
            try {
                if (File.Exists(filePath)) {
                    File.Delete(filePath);
                }
            } catch (System.Exception ex) {
                System.Diagnostics.Trace.TraceWarning("delete \"{0}\" failed: {1}", filePath, ex.Message);
            }

            return !File.Exists(filePath);
        }
    }
}
