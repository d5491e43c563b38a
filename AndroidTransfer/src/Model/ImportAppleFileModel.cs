/*
 * Plain data holder for one imported media file: its path, rating, play count and last-played
 * value, plus the IsAlreadyExist and IsLocalExist flags, which are both false until set.
 */
namespace AndroidTransfer.Model
{
    /// <summary>
    /// 导入媒体文件信息
    /// </summary>
    public class ImportAppleFileModel
    {
        public string FilePath { get; set; }

        public int Rating { get; set; }

        public int PlayCount { get; set; }

        public uint LastPlayedInt { get; set; }

        private bool _isAlreadyExist = false;

        public bool IsAlreadyExist
        {
            get { return _isAlreadyExist; }
            set { _isAlreadyExist = value; }
        }
        private bool _isLocalExist = false;

        public bool IsLocalExist
        {
            get { return _isLocalExist; }
            set { _isLocalExist = value; }
        }
    }
}
