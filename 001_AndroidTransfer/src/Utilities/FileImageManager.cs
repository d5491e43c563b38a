using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using AndroidTransfer.Model.AndroidModel;

namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// The icons of the file lists: the system's icon of a file type (by extension) or of a folder,
    /// and the document kind of a phone file by its MIME type.
    /// </summary>
    public static class FileImageManager
    {
        private const string FolderType = "folder";
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The icon key of a file: "folder", or its extension in lower case (".mp3"); a small icon
        /// is asked for with isLargeIcon false.
        /// </summary>
        public static string GetFileType(string extension, bool isFolder, bool isLargeIcon = true)
        {
            string type = isFolder ? FolderType : (extension ?? "").Trim().ToLowerInvariant();
            return isLargeIcon ? type : type + "|small";
        }

        /// <summary>The system's icon of a key from GetFileType or of an extension; null when there is none.</summary>
        public static BitmapSource GetIcon(string fileType, string filePath = "")
        {
            string type = fileType ?? "";
            uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | SHGFI_LARGEICON;
            if (type.EndsWith("|small"))
            {
                type = type.Substring(0, type.Length - "|small".Length);
                flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | SHGFI_SMALLICON;
            }
            bool isFolder = type == FolderType;
            string name = isFolder ? "folder" : "file" + type;
            try
            {
                SHFILEINFO info = new SHFILEINFO();
                SHGetFileInfo(name, isFolder ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), flags);
                if (info.hIcon == IntPtr.Zero)
                {
                    return null;
                }
                try
                {
                    BitmapSource icon = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    icon.Freeze();
                    return icon;
                }
                finally
                {
                    DestroyIcon(info.hIcon);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get file icon failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>The document kind of a MIME type; expandName gets the extension whose icon it shows.</summary>
        public static DocumentTypeEnum GetDocumentType(string mimetype, ref string expandName)
        {
            string mime = (mimetype ?? "").ToLowerInvariant();
            if (mime == "application/pdf")
            {
                expandName = ".pdf";
                return DocumentTypeEnum.PDF;
            }
            if (mime == "application/msword" || mime.Contains("wordprocessingml"))
            {
                expandName = ".docx";
                return DocumentTypeEnum.Word;
            }
            if (mime == "application/vnd.ms-excel" || mime.Contains("spreadsheetml"))
            {
                expandName = ".xlsx";
                return DocumentTypeEnum.Excel;
            }
            if (mime == "application/vnd.ms-powerpoint" || mime.Contains("presentationml"))
            {
                expandName = ".pptx";
                return DocumentTypeEnum.PPT;
            }
            if (mime.StartsWith("text/"))
            {
                expandName = ".txt";
                return DocumentTypeEnum.Txt;
            }
            if (mime == "application/epub+zip")
            {
                expandName = ".epub";
                return DocumentTypeEnum.Epub;
            }
            expandName = "";
            return DocumentTypeEnum.Other;
        }
    }
}
