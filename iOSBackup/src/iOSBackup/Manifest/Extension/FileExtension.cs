/*
 * Best-effort file helpers that never throw. A copy removes any existing target first and creates
 * the destination folder if needed. Null or empty source paths are ignored, and failures leave the
 * target missing or unchanged with no error reported.
 */
using System;
using System.IO;

namespace iOSBackup.Manifest.Extension
{
    static class FileExtension
    {
        public static void FileTryCopyToFolder(this string file, string targteFolder)
        {
            if (string.IsNullOrEmpty(file))
                return;
            var filename = Path.GetFileName(file);
            FileTryCopy(file, Path.Combine(targteFolder, filename));

        }

        public static void FileTryCopy(this string file, string target)
        {
            if (string.IsNullOrEmpty(file))
                return;
            // File.Copy without the overwrite flag throws if the target exists, so the target is
            // deleted first. If that delete fails, the copy then fails silently.
            FileTryDelete(target);
            try
            {
                var dir = Path.GetDirectoryName(target);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.Copy(file, target);
            }
            catch (Exception)
            {
            }
        }

        public static void FileTryDelete(this string file)
        {
            if (string.IsNullOrEmpty(file))
                return;
            if (!File.Exists(file))
                return;
            try
            {
                File.Delete(file);
            }
            catch (Exception)
            {
            }
        }
    }
}
