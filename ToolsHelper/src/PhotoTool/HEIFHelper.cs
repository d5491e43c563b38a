using System;
using System.IO;
using ImageConvertor;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace ToolsHelper.PhotoTool
{
    /// <summary>
    /// Turns an exported HEIC/HEIF photo into a JPEG named name.jpg beside it, through the image
    /// converter library; any other file is left as it is.
    /// </summary>
    public static class HEIFHelper
    {
        /// <summary>
        /// Converts heicPath when its content is HEIC/HEIF, working in folder, and puts the JPEG
        /// beside it in place of the HEIC. Returns the JPEG path, or heicPath when nothing was
        /// converted.
        /// </summary>
        public static string Heic2Jpg(string extension, string heicPath, string name, string folder)
        {
            try
            {
                if (!File.Exists(heicPath) || !IMGConvertor.CheckIsHeic(heicPath, extension))
                    return heicPath;
                string targetFolder = Path.GetDirectoryName(heicPath);
                if (string.IsNullOrEmpty(folder))
                    folder = targetFolder;
                Directory.CreateDirectory(folder);
                string jpgPath = IMGConvertor.Heic2Jpg(extension, heicPath, name, folder);
                if (jpgPath == heicPath || !File.Exists(jpgPath))
                    return heicPath;
                if (!string.Equals(Path.GetDirectoryName(jpgPath), targetFolder, StringComparison.OrdinalIgnoreCase))
                {
                    string finalPath = Tools.GetAvailableFilePath(targetFolder, name + ".jpg");
                    File.Move(jpgPath, finalPath);
                    jpgPath = finalPath;
                }
                return jpgPath;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Heic2Jpg failed: " + heicPath + ", " + ex.Message);
                return heicPath;
            }
        }

        /// <summary>
        /// As above, and the JPEG keeps the photo's creation time.
        /// </summary>
        public static string Heic2Jpg(string extension, string heicPath, string name, DateTime createTime, string folder)
        {
            string jpgPath = Heic2Jpg(extension, heicPath, name, folder);
            try
            {
                if (jpgPath != heicPath && File.Exists(jpgPath))
                {
                    File.SetCreationTime(jpgPath, createTime);
                    File.SetLastWriteTime(jpgPath, createTime);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Set jpg time failed: " + ex.Message);
            }
            return jpgPath;
        }
    }
}
