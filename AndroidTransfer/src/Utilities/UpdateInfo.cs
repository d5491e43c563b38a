using System;
using System.Collections.Generic;

namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// One release as AutoUpdate reads it from the update plist ("win" / "limit" and "update").
    /// </summary>
    public class UpdateInfo
    {
        public string ProductName { get; set; }
        public Version AppVersion { get; set; }
        public string ReleaseTime { get; set; }
        public string MinTime { get; set; }
        public bool MustUpdate { get; set; }
        public bool IsTimeLimit { get; set; }
        public int LimitDays { get; set; }
        public int LimitItems { get; set; }
        public List<ReleaseLog> ReleaseLogList { get; set; }
    }

    /// <summary>
    /// The release notes of one language.
    /// </summary>
    public class ReleaseLog
    {
        public string Language { get; set; }
        public List<string> Details { get; set; }
        public string Url { get; set; }
    }
}
