/*
 * Holds five landing-page link strings. The constructor sets them to fixed values, and plain
 * get/set properties expose them without checks. The first four links differ only in their
 * numbered "fea" query value, and the fifth has none.
 */
using System.Windows;
using System.Windows.Controls;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities.ActivityTool
{
    /// <summary>
    /// iCloud数据类
    /// </summary>
    public class iCloudData
    {
        //iCloud 
        private string _icloud_List1_URL = "";
        /// <summary>
        /// These start empty only until the constructor overwrites them, so a new instance never
        /// exposes an empty link.
        /// </summary>
        private string _icloud_List2_URL = "";
        private string _icloud_List3_URL = "";
        private string _icloud_List4_URL = "";
        private string _icloud_List5_URL = "";

        /// <summary>
        /// Every instance gets identical values. Callers that need other links must assign the
        /// properties after construction.
        /// </summary>
        public iCloudData()
        {
            Icloud_List1_URL = "https://www.vendor.example/landing/icloud-manager-adv.htm?fea=1";
            Icloud_List2_URL = "https://www.vendor.example/landing/icloud-manager-adv.htm?fea=2";
            Icloud_List3_URL = "https://www.vendor.example/landing/icloud-manager-adv.htm?fea=3";
            Icloud_List4_URL = "https://www.vendor.example/landing/icloud-manager-adv.htm?fea=4";
            // The fifth link omits the "fea" query that the first four carry.
            Icloud_List5_URL = "https://www.vendor.example/landing/icloud-manager-adv.htm";

        }

        /// <summary>
        /// Icloud数据链接1
        /// </summary>
        public string Icloud_List1_URL
        {
            get { return _icloud_List1_URL; }
            set { _icloud_List1_URL = value; }
        }

        /// <summary>
        /// Icloud数据链接2
        /// </summary>
        public string Icloud_List2_URL
        {
            get { return _icloud_List2_URL; }
            set { _icloud_List2_URL = value; }
        }

        /// <summary>
        /// Icloud数据链接3
        /// </summary>
        public string Icloud_List3_URL
        {
            get { return _icloud_List3_URL; }
            set { _icloud_List3_URL = value; }
        }

        /// <summary>
        /// Icloud数据链接4
        /// </summary>
        public string Icloud_List4_URL
        {
            get { return _icloud_List4_URL; }
            set { _icloud_List4_URL = value; }
        }

        /// <summary>
        /// Icloud数据链接5
        /// </summary>
        public string Icloud_List5_URL
        {
            get { return _icloud_List5_URL; }
            set { _icloud_List5_URL = value; }
        }

    }
}
