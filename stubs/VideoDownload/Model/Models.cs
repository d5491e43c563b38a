// Stands in for VideoDownload.Model of the absent VideoDownload library: a search request with its
// results, and one download task. (001's Model/YoutobeModel holds copies of these three classes.)
using System;
using System.Collections.Generic;

namespace VideoDownload.Model
{
    public class VideoInfo
    {
        public string title { get; set; }
        public string description { get; set; }
        public string publishedAt { get; set; }
        public string webUrl { get; set; }
        public string thumbnailsurl { get; set; }
    }

    public class SearchTextModel
    {
        public string SearchText { get; set; }
        /// <summary>Each search gets its own id; the answer carries it back.</summary>
        public string SearchGuid { get; set; } = Guid.NewGuid().ToString("N");
        public int SearchLimit { get; set; } = 16;
        /// <summary>The next-page token of the last answer; a search with a token asks for that page.</summary>
        public string SearchToken { get; set; }
        public bool IsSearchSuccess { get; set; }
        public List<VideoInfo> SearchResultList { get; set; } = new List<VideoInfo>();
        public string ErrorMessage { get; set; }
        public string SearchNextPagrGuid { get; set; }
    }

    public class DownloadEntity
    {
        public string url { get; set; }
        public string name { get; set; }
        public string localSavePath { get; set; }
        public string taskid { get; set; }
        public long size { get; set; }
        public string extension { get; set; }
    }
}
