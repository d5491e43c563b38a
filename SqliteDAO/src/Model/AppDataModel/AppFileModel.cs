/*
 * Carries one file entry as plain properties with no logic: a selection flag that starts true, a
 * string Appkey, a name, a path and a text size next to a numeric AppSize, and a FileType that
 * starts as AppType.Other.
 */
namespace SqliteDAO.Model.AppDataModel
{
    public class AppFileModel
    {
        private bool _isSelected = true;
        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; } }

        private string _appkey = "";
        public string Appkey { get { return _appkey; } set { _appkey = value; } }

        private string _fileName = "";
        public string FileName { get { return _fileName; } set { _fileName = value; } }

        /// <summary>
        /// Size is kept as text, apart from the numeric AppSize below, and nothing here keeps the
        /// two in step.
        /// </summary>
        private string _fileSize = "";
        public string FileSize { get { return _fileSize; } set { _fileSize = value; } }

        private long _appSize;
        public long AppSize { get { return _appSize; } set { _appSize = value; } }

        private string _filePath = "";
        public string FilePath { get { return _filePath; } set { _filePath = value; } }

        private AppType _fileType = AppType.Other;
        public AppType FileType { get { return _fileType; } set { _fileType = value; } }
    }
}
