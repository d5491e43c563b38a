/*
 * Holds one search request and its outcome: the query, paging token, result limit, success flag,
 * results and error message.
 */
using System;
using System.Collections.Generic;

namespace AndroidTransfer.Model.YoutobeModel
{
    public class SearchTextModel
    {
        public string SearchText {
            get;set;
        }
        /// <summary>
        /// Each instance gets a new GUID in "N" format: 32 hex digits without hyphens.
        /// </summary>
        public string SearchGuid { get; set; } = Guid.NewGuid().ToString("N");
        public int SearchLimit { get; set; } = 16;
        public string SearchToken {
            get;set;
        }
        public bool IsSearchSuccess
        { 
            get; set;
        }
        public List<VideoInfo> SearchResultList { get; set; } = new List<VideoInfo>();
        public string ErrorMessage
        {
            get; set;
        }
        public string SearchNextPagrGuid
        {
            get; set;
        }
    }
}
