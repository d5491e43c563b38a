/*
 * Copies a folder tree into a target folder, recreating subfolders and overwriting files with the
 * same name. The Try entry point swallows every exception, so a failure can leave the target
 * partly copied without the caller knowing.
 */
using System;
using System.IO;

namespace iOSBackup.Manifest.Extension
{
    static class DirectoryExtension
    {
        /// <summary>
        /// 复制文件夹
        /// </summary>
        /// <param name="path">原文件夹路径</param>
        /// <param name="target">目标文件夹路径</param>
        public static void DirectoryTryCopy(this string path, string target)
        {
            // Any error from listing or creating folders stops the copy at that point. Whatever
            // was already copied stays in place.
            try
            {
                DirectoryCopy(path, target);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 复制文件夹
        /// </summary>
        /// <param name="path">原文件夹路径</param>
        /// <param name="target">目标文件夹路径</param>
        static void DirectoryCopy(this string path, string target)
        {
            if (string.IsNullOrEmpty(path))
                return;
            if (!Directory.Exists(target))
                Directory.CreateDirectory(target);
            string[] fileNames = Directory.GetFiles(path);
            foreach (string fileName in fileNames)
            {
                // Per-file errors are swallowed inside FileTryCopyToFolder, so one bad file does
                // not stop the rest.
                fileName.FileTryCopyToFolder(target);
            }
            string[] directoryNames = Directory.GetDirectories(path);
            foreach (string directoryName in directoryNames)
            {
                // Recursion keeps each subfolder's own name under the matching target folder.
                DirectoryCopy(directoryName, Path.Combine(target, Path.GetFileName(directoryName)));
            }
        }
    }
}
