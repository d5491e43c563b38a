using System.IO;

namespace AirBackupManager.Model
{
    /// <summary>
    /// A backup folder whose predecessors are checked; FolderPath is its name under the backup root.
    /// </summary>
    public class ParentFolderModel
    {
        public string FolderPath { get; set; }

        public ParentFolderModel(string path)
        {
            FolderPath = new DirectoryInfo(path).Name;
        }
    }
}
