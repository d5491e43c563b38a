// Stands in for VideoDownload.EventHandle of the absent VideoDownload library: what the search,
// progress and finish events of VideoOperation carry.
using VideoDownload.Model;

namespace VideoDownload.EventHandle
{
    public class SearchEventHandler
    {
        public SearchTextModel SearchModel { get; set; }
    }

    public class ProgressEventhandler
    {
        public string TaskId { get; set; }
        /// <summary>Percent done, 0 to 100.</summary>
        public double LoadSize { get; set; }
    }

    public class FinishEventhandler
    {
        public string TaskId { get; set; }
        public bool Success { get; set; }
        /// <summary>The saved file on success; "forbidden" for an HTTP 403, else the error.</summary>
        public string Destination { get; set; }
    }
}
