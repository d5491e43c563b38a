/*
 * Data contracts for JSON from video search and video analysis responses; each DataMember name
 * matches its property name. A search returns a page of items plus a token for the next page. An
 * analysis returns one video's details with separate audio and video format lists. TaskModel pairs
 * a running task with its cancellation source.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Serialization;
namespace AndroidTransfer.Model.YoutobeModel
{
    [DataContract]
    public class Thumbnails
    {
        [DataMember(Name = "small")]
        public string small { get; set; }
        [DataMember(Name = "middle")]
        public string middle { get; set; }
        [DataMember(Name = "large")]
        public string large { get; set; }
    }
    /// <summary>
    /// One search hit; its thumbnail is a single URL string rather than a Thumbnails object.
    /// </summary>
    [DataContract]
    public class ItemsItem
    {
        [DataMember(Name = "title")]
        public string title { get; set; }
        [DataMember(Name = "description")]
        public string description { get; set; }
        [DataMember(Name = "publishedAt")]
        public string publishedAt { get; set; }
        [DataMember(Name = "webpageUrl")]
        public string webpageUrl { get; set; }

        [DataMember(Name = "thumbnail")]
        public string thumbnail { get; set; }
    }

    /// <summary>
    /// nextPageToken is what a follow-up request uses to fetch the next page of items.
    /// </summary>
    [DataContract]
    public class VideoSearch
    {
        [DataMember(Name = "nextPageToken")]
        public string nextPageToken { get; set; }

        [DataMember(Name = "items")]
        public List<ItemsItem> items { get; set; }
    }
    /// <summary>
    /// rate and size stay strings here; DownloadListModel converts them to numbers and display
    /// text.
    /// </summary>
    [DataContract]
    public class VideoItem
    {
        [DataMember(Name = "ext")]
        public string ext { get; set; }
        [DataMember(Name = "rate")]
        public string rate { get; set; }
        [DataMember(Name = "size")]
        public string size { get; set; }
        [DataMember(Name = "url")]
        public string url { get; set; }
    }

    [DataContract]
    public class AnalysisRoot
    {
        [DataMember(Name = "title")]
        public string title { get; set; }
        [DataMember(Name = "description")]
        public string description { get; set; }
        [DataMember(Name = "publishedAt")]
        public string publishedAt { get; set; }

        [DataMember(Name = "audio")]
        public List<VideoItem> audio { get; set; }
        [DataMember(Name = "duration")]
        public string duration { get; set; }
        [DataMember(Name = "source")]
        public string source { get; set; }
        [DataMember(Name = "thumbnail")]
        public string thumbnail { get; set; }
        [DataMember(Name = "video")]
        public List<VideoItem> video { get; set; }

        [DataMember(Name = "views")]
        public string views { get; set; }
    }
    public class TaskModel
    {
        /// <summary>
        /// The outer task's result is the inner task, so the outer task completes once the inner
        /// one is returned, not when the inner bool result is ready.
        /// </summary>
        public Task<Task<bool>> task { get; set; }

        public CancellationTokenSource cancellationTokenSource { get; set; }
    }
}
