/*
 * Holds a count and five landing-page link strings. The constructor sets all of them to fixed
 * values, and plain get/set properties expose them without checks. The first four links differ
 * only in the numbered "fea" query value, and the fifth has no query.
 */
using System.Windows;
using System.Windows.Controls;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities.ActivityTool
{
    /// <summary>
    /// 媒体下载器数据类
    /// </summary>
    public class MediaDonwloaderData
    {
        /// <summary>
        /// The constructor sets this to 1. Nothing in this class reads it or ties it to the number
        /// of links.
        /// </summary>
        private int _donwloadCount;
        /// <summary>
        /// These start empty only until the constructor overwrites them, so a new instance never
        /// exposes an empty link.
        /// </summary>
        private string _donwload_List1_URL = "";
        private string _donwload_List2_URL = "";
        private string _donwload_List3_URL = "";
        private string _donwload_List4_URL = "";
        private string _donwload_List5_URL = "";

        /// <summary>
        /// Every instance starts with the same values. Callers that need other links must overwrite
        /// the properties afterwards.
        /// </summary>
        public MediaDonwloaderData()
        {
            DonwloadCount = 1;
            Donwload_List1_URL = "https://www.vendor.example/landing/media-downloader-adv.htm?fea=1";
            Donwload_List2_URL = "https://www.vendor.example/landing/media-downloader-adv.htm?fea=2";
            Donwload_List3_URL = "https://www.vendor.example/landing/media-downloader-adv.htm?fea=3";
            Donwload_List4_URL = "https://www.vendor.example/landing/media-downloader-adv.htm?fea=4";
            // The fifth link has no "fea" query, unlike the first four.
            Donwload_List5_URL = "https://www.vendor.example/landing/media-downloader-adv.htm";
        }

        public int DonwloadCount
        {
            get { return _donwloadCount; }
            set { _donwloadCount = value; }
        }

        /// <summary>
        /// 媒体下载器数据链接1
        /// </summary>
        public string Donwload_List1_URL
        {
            get { return _donwload_List1_URL; }
            set { _donwload_List1_URL = value; }
        }

        /// <summary>
        /// 媒体下载器数据链接2
        /// </summary>
        public string Donwload_List2_URL
        {
            get { return _donwload_List2_URL; }
            set { _donwload_List2_URL = value; }
        }

        /// <summary>
        /// 媒体下载器数据链接3
        /// </summary>
        public string Donwload_List3_URL
        {
            get { return _donwload_List3_URL; }
            set { _donwload_List3_URL = value; }
        }

        /// <summary>
        /// 媒体下载器数据链接4
        /// </summary>
        public string Donwload_List4_URL
        {
            get { return _donwload_List4_URL; }
            set { _donwload_List4_URL = value; }
        }

        /// <summary>
        /// 媒体下载器数据链接5
        /// </summary>
        public string Donwload_List5_URL
        {
            get { return _donwload_List5_URL; }
            set { _donwload_List5_URL = value; }
        }

    }
}
