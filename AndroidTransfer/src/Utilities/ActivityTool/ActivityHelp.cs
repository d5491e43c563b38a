/*
 * Keeps one shared ActivityHelp that holds the data objects for three activity areas (media
 * download, iCloud and iOS Mover), and updates them from a nested config dictionary. getInstence
 * creates the instance on first use, and the field initialisers create the data objects with their
 * default values at that moment. AnalyzeUpdateConfigActivity then walks the "win" and "activity"
 * levels and overwrites values one key at a time. Callers read the public fields directly, so they
 * see changes made in place. No events are raised.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CommonModelLibrary.Model;
using AndroidTransfer.ViewModel;

namespace AndroidTransfer.Utilities.ActivityTool
{
    /// <summary>
    /// 活动配置数据帮助类
    /// </summary>
    public class ActivityHelp
    {
        /// <summary>
        /// Created lazily by getInstence and then returned on every later call.
        /// </summary>
        private static ActivityHelp _instence;
        //媒体下载数据类
        public MediaDonwloaderData MediaDownloadInfo = new MediaDonwloaderData();
        //Icloud的数据类
        public iCloudData iCloudInfo = new iCloudData();
        /// <summary>
        /// Field initialisers run when the singleton is first created, and that is when
        /// iOSMoverData reads its language texts.
        /// </summary>
        public iOSMoverData iOSMoverInfo = new iOSMoverData();
        //是否显示活动
        private bool _isShowActivity = true;

        /// <summary>
        /// Starts true. AnalyzeUpdateConfigActivity never touches it, so it changes only when a
        /// caller sets it.
        /// </summary>
        public bool IsShowActivity
        {
            get { return _isShowActivity; }
            set { _isShowActivity = value; }
        }

        /// <summary>
        /// The constructor is public, so code can build instances other than the one getInstence
        /// returns. Each one gets its own fresh data objects and does not see config applied to the
        /// shared instance.
        /// </summary>
        public ActivityHelp()
        {

        }
        /// <summary>
        /// The first call builds the instance and its data objects. Every later call returns that
        /// same object, so every reader shares the values set through it.
        /// </summary>
        public static ActivityHelp getInstence()
        {
            if (_instence == null)
            {
                _instence = new ActivityHelp();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// Expects a root dictionary with "win", then "activity", then the "download", "icloud" and
        /// "iosmover" sections. A null argument, or a missing or non-dictionary "win" or "activity"
        /// level, leaves all current values unchanged.
        /// </summary>
        public void AnalyzeUpdateConfigActivity(Dictionary<string, object> updateDictionary)
        {
            if (updateDictionary == null)
            {
                return;
            }
            // Each level is checked with ContainsKey before it is indexed, so a missing key
            // returns quietly instead of throwing KeyNotFoundException.
            if (updateDictionary.ContainsKey("win"))
            {
                object winobject = updateDictionary["win"];
                // The is test comes before the as cast, so windict cannot be null on the next
                // line. Any other value type, such as a string or a list, ends the parse here.
                if (winobject is Dictionary<string, object>)
                {
                    Dictionary<string, object> windict = winobject as Dictionary<string, object>;
                    if (windict.ContainsKey("activity"))
                    {
                        object activityobject = windict["activity"];
                        if (activityobject is Dictionary<string, object>)
                        {
                            Dictionary<string, object> activitydict = activityobject as Dictionary<string, object>;

                            //解析三个模块广告
                            if (activitydict.ContainsKey("download") && activitydict["download"] is Dictionary<string, object>)
                            {
                                // The download, icloud and iosmover sections are read
                                // independently. If one is missing or is not a dictionary, the
                                // other two are still applied.
                                Dictionary<string, object> downloadDict = activitydict["download"] as Dictionary<string, object>;

                                // Each link key is tested on its own, so a section can update only
                                // some links. For example, a download section holding only
                                // ListTitle3_URL changes Donwload_List3_URL and leaves the other
                                // four links as they were.
                                if (downloadDict.ContainsKey("ListTitle1_URL"))
                                {
                                    // A key present with a null value clears the link to an empty
                                    // string. Only absent keys keep the constructor default.
                                    MediaDownloadInfo.Donwload_List1_URL = downloadDict["ListTitle1_URL"] != null ? downloadDict["ListTitle1_URL"].ToString() : "";
                                }
                                if (downloadDict.ContainsKey("ListTitle2_URL"))
                                {
                                    MediaDownloadInfo.Donwload_List2_URL = downloadDict["ListTitle2_URL"] != null ? downloadDict["ListTitle2_URL"].ToString() : "";
                                }
                                if (downloadDict.ContainsKey("ListTitle3_URL"))
                                {
                                    MediaDownloadInfo.Donwload_List3_URL = downloadDict["ListTitle3_URL"] != null ? downloadDict["ListTitle3_URL"].ToString() : "";
                                }
                                if (downloadDict.ContainsKey("ListTitle4_URL"))
                                {
                                    MediaDownloadInfo.Donwload_List4_URL = downloadDict["ListTitle4_URL"] != null ? downloadDict["ListTitle4_URL"].ToString() : "";
                                }
                                if (downloadDict.ContainsKey("ListTitle5_URL"))
                                {
                                    MediaDownloadInfo.Donwload_List5_URL = downloadDict["ListTitle5_URL"] != null ? downloadDict["ListTitle5_URL"].ToString() : "";
                                }
                                // Convert.ToInt32 rounds a floating-point value to the nearest
                                // even integer, so 2.5 gives 2 and 3.5 gives 4. A string "3" gives
                                // 3.
                                if (downloadDict.ContainsKey("donwloadCount"))
                                {
                                    // A null value falls back to 1. A non-numeric string makes
                                    // Convert.ToInt32 throw FormatException, and a number outside
                                    // the int range throws OverflowException.
                                    MediaDownloadInfo.DonwloadCount = downloadDict["donwloadCount"] != null ? Convert.ToInt32(downloadDict["donwloadCount"]) : 1;
                                }
                            }
                            // The icloud section reads only the five link keys. It has no count
                            // field.
                            if (activitydict.ContainsKey("icloud") && activitydict["icloud"] is Dictionary<string, object>)
                            {
                                Dictionary<string, object> icloudDict = activitydict["icloud"] as Dictionary<string, object>;

                                if (icloudDict.ContainsKey("ListTitle1_URL"))
                                {
                                    // ToString is called on whatever value is stored, so a number
                                    // such as 5 becomes the link "5". The value is not checked to
                                    // be a URL.
                                    iCloudInfo.Icloud_List1_URL = icloudDict["ListTitle1_URL"] != null ? icloudDict["ListTitle1_URL"].ToString() : "";
                                }
                                if (icloudDict.ContainsKey("ListTitle2_URL"))
                                {
                                    iCloudInfo.Icloud_List2_URL = icloudDict["ListTitle2_URL"] != null ? icloudDict["ListTitle2_URL"].ToString() : "";
                                }
                                if (icloudDict.ContainsKey("ListTitle3_URL"))
                                {
                                    iCloudInfo.Icloud_List3_URL = icloudDict["ListTitle3_URL"] != null ? icloudDict["ListTitle3_URL"].ToString() : "";
                                }
                                if (icloudDict.ContainsKey("ListTitle4_URL"))
                                {
                                    iCloudInfo.Icloud_List4_URL = icloudDict["ListTitle4_URL"] != null ? icloudDict["ListTitle4_URL"].ToString() : "";
                                }
                                if (icloudDict.ContainsKey("ListTitle5_URL"))
                                {
                                    iCloudInfo.Icloud_List5_URL = icloudDict["ListTitle5_URL"] != null ? icloudDict["ListTitle5_URL"].ToString() : "";
                                }
                            }
                            if (activitydict.ContainsKey("iosmover") && activitydict["iosmover"] is Dictionary<string, object>)
                            {
                                Dictionary<string, object> iosmoverDict = activitydict["iosmover"] as Dictionary<string, object>;

                                // These texts replace the language-resource defaults that
                                // iOSMoverData read when it was constructed. The config version
                                // stays in place after a later language switch.
                                if (iosmoverDict.ContainsKey("ViewTitle"))
                                {
                                    iOSMoverInfo.ViewTitle = iosmoverDict["ViewTitle"] != null ? iosmoverDict["ViewTitle"].ToString() : "";
                                }
                                if (iosmoverDict.ContainsKey("ViewSubTitle"))
                                {
                                    iOSMoverInfo.ViewSubTitle = iosmoverDict["ViewSubTitle"] != null ? iosmoverDict["ViewSubTitle"].ToString() : "";
                                }
                                if (iosmoverDict.ContainsKey("ViewDescription"))
                                {
                                    iOSMoverInfo.ViewDescription = iosmoverDict["ViewDescription"] != null ? iosmoverDict["ViewDescription"].ToString() : "";
                                }
                                if (iosmoverDict.ContainsKey("ButtonContent"))
                                {
                                    iOSMoverInfo.BtnContent = iosmoverDict["ButtonContent"] != null ? iosmoverDict["ButtonContent"].ToString() : "";
                                }
                                // Only a List<object> is accepted; "URL" in any other shape is
                                // ignored.
                                if (iosmoverDict.ContainsKey("URL") && iosmoverDict["URL"] is List<object>)
                                {
                                    // Because of the is test above, datas is never null here. An
                                    // empty list leaves IOSMoverURLs unchanged.
                                    List<object> datas = iosmoverDict["URL"] as List<object>;
                                    if (datas != null && datas.Count > 0)
                                    {
                                        // Null entries are skipped. Nothing is cleared first, so
                                        // every call appends again after whatever the list holds,
                                        // defaults included.
                                        foreach (object data in datas)
                                        {
                                            if (data != null)
                                            {
                                                // For example, a config with two URLs gives five
                                                // entries after the three defaults. Running the same
                                                // config a second time gives seven, because
                                                // duplicates are not filtered.
                                                iOSMoverInfo.IOSMoverURLs.Add(data.ToString());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
