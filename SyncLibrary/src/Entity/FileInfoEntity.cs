/*
 * Plain holder for one file's name, path, size and last edit time. Nothing here fills in or checks
 * the values, and every string starts empty rather than null.
 */
namespace SyncLibrary.Entity
{
    public class FileInfoEntity
    {
        private string _fileName = "";

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        private string _filePath = "";

        public string FilePath 
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        /// <summary>
        /// Size in bytes as a number. FileSize below keeps a separate text form, and nothing here
        /// keeps the two in step.
        /// </summary>
        private long _byteLenth;

        public long ByteLenth 
        {
            get { return _byteLenth; }
            set { _byteLenth = value; }
        }

        private string _fileSize = "";

        public string FileSize 
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        private string _astEditedTime = "";

        public string LastEditedTime 
        {
            get { return _astEditedTime; }
            set { _astEditedTime = value; }
        }

    }
}
