// Stands in for itunemobie.commoncommand of the absent itunemobie library: the JSON shape of
// Chrome's "Bookmarks" file ({"roots": {"bookmark_bar": {...}, "other": {...}, "synced": {...}}},
// each node with name, type "folder" or "url", url and children), read by a JSON deserializer.
using System.Collections.Generic;

namespace itunemobie.commoncommand
{
    public class ChromeRootBookmark
    {
        public rootsData roots { get; set; }
    }

    public class rootsData
    {
        public ChromeBookmark bookmark_bar { get; set; }
        public ChromeBookmark other { get; set; }
        public ChromeBookmark synced { get; set; }
    }

    public class ChromeBookmark
    {
        public string name { get; set; }
        public string type { get; set; }
        public List<ChromeData> children { get; set; }
    }

    public class ChromeData
    {
        public string name { get; set; }
        public string type { get; set; }
        public string url { get; set; }
        public List<ChromeData> children { get; set; }
    }
}
