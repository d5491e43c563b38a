/*
 * Plain record of one download: source url, name, local save path, task id, size in a long, and
 * file extension, all set and read by other code.
 */
namespace AndroidTransfer.Model.YoutobeModel
{
    public class DownloadEntity
    {
        public string url
        {
            get; set;
        }
        public string name
        {
            get; set;
        }
        public string localSavePath
        {
            get; set;
        }
        public string taskid
        {
            get; set;
        }
        public long size
        {
            get; set;
        }
        public string extension
        {
            get; set;
        }
    }
}
