using System;
using System.Windows.Media.Imaging;
using AndroidTransfer.Converts.IconConvert;
using AndroidTransfer.Model.AndroidModel;

namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// The icons of the file lists: the system's icon of a file type (by extension) or of a folder,
    /// and the document kind of a phone file by its MIME type or extension.
    /// </summary>
    public static class FileImageManager
    {
        private const string FolderType = "folder";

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
            bool small = type.EndsWith("|small");
            if (small)
            {
                type = type.Substring(0, type.Length - "|small".Length);
            }
            try
            {
                // A name with no extension gets the folder icon.
                return IconExtractor.GetIcon(type == FolderType ? "folder" : "file" + type, small, false) as BitmapSource;
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get file icon failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>The document kind of a MIME type or of an extension ("PDF", as the Android document page gives it); expandName gets the extension whose icon it shows.</summary>
        public static DocumentTypeEnum GetDocumentType(string mimetype, ref string expandName)
        {
            string mime = (mimetype ?? "").ToLowerInvariant();
            if (mime == "application/pdf" || mime == "pdf")
            {
                expandName = ".pdf";
                return DocumentTypeEnum.PDF;
            }
            if (mime == "application/msword" || mime.Contains("wordprocessingml") || mime == "doc" || mime == "docx")
            {
                expandName = ".docx";
                return DocumentTypeEnum.Word;
            }
            if (mime == "application/vnd.ms-excel" || mime.Contains("spreadsheetml") || mime == "xls" || mime == "xlsx")
            {
                expandName = ".xlsx";
                return DocumentTypeEnum.Excel;
            }
            if (mime == "application/vnd.ms-powerpoint" || mime.Contains("presentationml") || mime == "ppt" || mime == "pptx")
            {
                expandName = ".pptx";
                return DocumentTypeEnum.PPT;
            }
            if (mime.StartsWith("text/") || mime == "txt")
            {
                expandName = ".txt";
                return DocumentTypeEnum.Txt;
            }
            if (mime == "application/epub+zip" || mime == "epub")
            {
                expandName = ".epub";
                return DocumentTypeEnum.Epub;
            }
            expandName = "";
            return DocumentTypeEnum.Other;
        }
    }
}
