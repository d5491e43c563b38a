/*
 * Describes one cached file by domain, relative path, name, long size and save path.
 */
namespace SqliteDAO.Model {
    public class iCloudCacheModel {

        public string Domain { get; set; }

        public string RelativePath { get; set; }

        public string FileName { get; set; }

        public long FileSize { get; set; }

       public string SavePath { get; set; }
    }
}
