// Stands in for the absent ImageConvertor library (HEIC/HEIF/AVIF/JXL to JPEG). It tells the
// formats apart by their header bytes and hands the conversion to the host's converter
// programs: heif-convert for HEIC/HEIF/AVIF, djxl for JPEG XL, convert (ImageMagick) otherwise.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ImageConvertor
{
    public enum SupportConvertFormat
    {
        None = 0,
        Heic = 1,
        Heif = 2,
        Avif = 3,
        Jxl = 4
    }

    public static class IMGConvertor
    {
        /// <summary>
        /// The format named by the file's header: the ISO-BMFF "ftyp" brand, or the JPEG XL marks.
        /// </summary>
        public static SupportConvertFormat CheckFormat(string path)
        {
            byte[] head = new byte[16];
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    if (stream.Read(head, 0, head.Length) < 12)
                        return SupportConvertFormat.None;
                }
            }
            catch (Exception)
            {
                return SupportConvertFormat.None;
            }
            if ((head[0] == 0xFF && head[1] == 0x0A) || Encoding.ASCII.GetString(head, 4, 4) == "JXL ")
                return SupportConvertFormat.Jxl;
            if (Encoding.ASCII.GetString(head, 4, 4) != "ftyp")
                return SupportConvertFormat.None;
            switch (Encoding.ASCII.GetString(head, 8, 4))
            {
                case "heic":
                case "heix":
                case "hevc":
                case "hevx":
                case "heim":
                case "heis":
                    return SupportConvertFormat.Heic;
                case "mif1":
                case "msf1":
                    return SupportConvertFormat.Heif;
                case "avif":
                    return SupportConvertFormat.Avif;
                default:
                    return SupportConvertFormat.None;
            }
        }

        /// <summary>
        /// True when the file holds a HEIC or HEIF image, whatever its extension.
        /// </summary>
        public static bool CheckIsHeic(string path, string extension)
        {
            SupportConvertFormat format = CheckFormat(path);
            return format == SupportConvertFormat.Heic || format == SupportConvertFormat.Heif;
        }

        /// <summary>
        /// Writes the image at sourcePath as targetPath (the target's extension names the output
        /// format); true when the target exists afterwards.
        /// </summary>
        public static bool Convert(string sourcePath, string targetPath)
        {
            string program;
            switch (CheckFormat(sourcePath))
            {
                case SupportConvertFormat.Heic:
                case SupportConvertFormat.Heif:
                case SupportConvertFormat.Avif:
                    program = "heif-convert";
                    break;
                case SupportConvertFormat.Jxl:
                    program = "djxl";
                    break;
                default:
                    program = "convert";
                    break;
            }
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(program, "\"" + sourcePath + "\" \"" + targetPath + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return File.Exists(targetPath);
        }

        /// <summary>
        /// Converts a HEIC file to folder\name.jpg and deletes the HEIC; returns the JPEG path, or
        /// the HEIC path when the conversion fails.
        /// </summary>
        public static string Heic2Jpg(string extension, string heicPath, string name, string folder)
        {
            string jpgPath = Path.Combine(folder, name + ".jpg");
            for (int i = 1; File.Exists(jpgPath); i++)
            {
                jpgPath = Path.Combine(folder, name + "(" + i + ").jpg");
            }
            if (Convert(heicPath, jpgPath))
            {
                File.Delete(heicPath);
                return jpgPath;
            }
            return heicPath;
        }
    }
}
