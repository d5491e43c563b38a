/*
 * Plain record of one video: title, description, publish time, web URL, thumbnail URL and a list
 * of loosely typed key/value tables under videoInfo.
 */
using System.Collections;
using System.Collections.Generic;

namespace AndroidTransfer.Model.YoutobeModel
{
    public class VideoInfo
    {
        public string title
        {
            get;set;
        }
        public string description { get; set; }
        public string publishedAt
        {
            get;set;
        }
        public string webUrl {
            get;set;
        }
        public string thumbnailsurl
        {
            get;set;
        }
        public List<Hashtable> videoInfo
        {
            get;set;
        }
    }
}
