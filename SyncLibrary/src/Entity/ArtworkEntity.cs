/*
 * Holds one cover image reference for a track: which artwork format it is and the device path of
 * its file. Both values start as empty strings, not null.
 */
namespace SyncLibrary.Entity
{
    public class ArtworkEntity
    {
        private string _formatType = "";

        public string FormatType             
        {
            get { return _formatType; }
            set { _formatType = value; }
        }

        private string _filePath = "";

        public string FilePath 
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

    }
}
