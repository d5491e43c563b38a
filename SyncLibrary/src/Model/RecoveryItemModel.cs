/*
 * Describes one file offered for recovery by its path, format and title. Unlike the Entity
 * classes, these fields have no initializer, so each property reads null until it is set.
 */
namespace SyncLibrary.Model
{
    public class RecoveryItemModel
    {
        private string _filePath;
        private string _fileFormat;
        private string _fileTitle;

        public string FilePath
        {
            get { return _filePath;}
            set { _filePath = value;}
        }

        public string FileFormat
        {
            get
            {
                return _fileFormat;
            }
            set { _fileFormat = value; }
        }

        public string FileTitle
        {
            get { return _fileTitle; }
            set { _fileTitle = value; }
        }
    }
}
