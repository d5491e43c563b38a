/*
 * Decides when to offer a share dialog and builds what it shows. ShareHelper is used through one
 * shared instance whose SuccessCount and TotalCount are set by callers. GetShareViewData fetches
 * remote dialog data on a background thread into _shareViewDic. Later, CheckIsShare compares the
 * counts and, when the threshold and saved settings allow, opens ShareWindow on the UI thread.
 * ShareViewModel turns the fetched dictionary into a background image and a localized title,
 * picking one of three variants by UnsharedTimes and falling back to local resources for any part
 * that is missing or fails.
 */
using AndroidTransfer.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;

namespace AndroidTransfer.AnyDroid.Share
{
    public class ShareHelper
    {
        /// <summary>
        /// Read once per instance from the language resources. When false, GetShareViewData fetches
        /// nothing, and CheckIsShare neither shows the dialog nor resets the counts.
        /// </summary>
        private bool _isAnyDroid = AndroidTransfer.Utilities.LanguageResManager.GetResourceBoolValue("IsAnyDroid");
        private static ShareHelper _instance;
        /// <summary>
        /// Creates the shared instance on the first call and returns that same object on every
        /// later call.
        /// </summary>
        public static ShareHelper GetInstence()
        {
            if (_instance == null)
                _instance = new ShareHelper();

            return _instance;
        }

        public int SuccessCount { get; set; }

        public int TotalCount { get; set; }

        private Dictionary<string, object> _shareViewDic;

        /// <summary>
        /// Starts a named background thread and returns at once. After a 3-second wait the thread
        /// stores the fetched dictionary in _shareViewDic. The fetch is skipped once the user has
        /// shared or UnsharedTimes has reached 3, the same gate CheckIsShare applies. If the dialog
        /// opens before the fetch finishes, _shareViewDic is still null and the view model uses
        /// local resources.
        /// </summary>
        public void GetShareViewData()
        {
            new System.Threading.Thread(() =>
            {
                if (_isAnyDroid)
                {
                    if (!AndroidTransfer.Properties.Settings.Default.IsAlreadyShare && AndroidTransfer.Properties.Settings.Default.UnsharedTimes < 3)
                    {
                        System.Threading.Thread.Sleep(3000);
                        _shareViewDic = AutoUpdate.getInstence().GetShareViewData();
                    }
                }
            })
            { Name = "DownloadShareView" }.Start();
        }

        //展示分享窗口
        public void CheckIsShare()
        {
            if (_isAnyDroid)
            {
                // The dialog needs at least 50 successes and no fewer successes than the total.
                // For example, TotalCount 60 needs SuccessCount 60, while TotalCount 20 still
                // needs 50.
                if (SuccessCount >= Math.Max(TotalCount, 50))
                {
                    if (!AndroidTransfer.Properties.Settings.Default.IsAlreadyShare && AndroidTransfer.Properties.Settings.Default.UnsharedTimes < 3)
                    {
                        OpenShareWindow();
                    }
                }

                // The counts reset after every check, whether or not the dialog was shown, so each
                // batch is judged on its own.
                SuccessCount = 0;
                TotalCount = 0;
            }
        }

        private void OpenShareWindow()
        {
            // Invoke runs the block on the UI thread and waits for it. ShowDialog then blocks
            // until the window closes, so CheckIsShare returns only after that. Nothing happens
            // when there is no current Application.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                ShareViewModel shareVM = new ShareViewModel(_shareViewDic);
                ShareWindow sw = new ShareWindow();
                sw.DataContext = shareVM;
                MainWindow mw = ProgramCaches.getInstence().MainWindowObject;
                // Without a main window the dialog gets no owner, so CenterOwner has nothing to
                // center on.
                if (mw != null)
                {
                    sw.Owner = mw;
                }
                sw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                sw.ShowDialog();
            });
        }
    }



    public class ShareViewModel : ViewModel.ViewModelBase
    {
        private System.Windows.Media.ImageSource _backgroundImg = null;
        public System.Windows.Media.ImageSource BackgroundImg
        {
            get
            {
                return _backgroundImg;
            }
            set
            {
                _backgroundImg = value;
                OnPropertyChanged("BackgroundImg");
            }
        }

        private string _shareTitle = "";
        public string ShareTitle
        {
            get
            {
                return _shareTitle;
            }
            set
            {
                _shareTitle = value;
                OnPropertyChanged("ShareTitle");
            }
        }

        public ShareViewModel(Dictionary<string, object> dic)
        {
            // Picks one of three variants, 0 to 2, which indexes both the remote lists and the
            // local fallbacks. For example, UnsharedTimes 4 gives 1, the second image and title.
            uint times = AndroidTransfer.Properties.Settings.Default.UnsharedTimes % 3;

            if (dic != null && dic.ContainsKey("pic-win"))
            {
                if (dic["pic-win"] is List<object> imglist)
                {
                    // A list shorter than times + 1, or text that is not an absolute URI, throws
                    // here. The catch leaves BackgroundImg null, so the local image below is used
                    // instead.
                    try
                    {
                        if (imglist[(int)times] is string imgurl)
                        {
                            BackgroundImg = new System.Windows.Media.Imaging.BitmapImage(new Uri(imgurl, UriKind.Absolute));
                        }
                    }
                    catch
                    {
                        BackgroundImg = null;
                    }
                }
            }

            if (BackgroundImg == null)
            {
                switch (times)
                {
                    case 0:
                        BackgroundImg = AndroidTransfer.Utilities.LanguageResManager.GetImageSourceValue("AnyDroid_ShareView_Bg_1");
                        break;
                    case 1:
                        BackgroundImg = AndroidTransfer.Utilities.LanguageResManager.GetImageSourceValue("AnyDroid_ShareView_Bg_2");
                        break;
                    case 2:
                        BackgroundImg = AndroidTransfer.Utilities.LanguageResManager.GetImageSourceValue("AnyDroid_ShareView_Bg_3");
                        break;
                    default:
                        BackgroundImg = AndroidTransfer.Utilities.LanguageResManager.GetImageSourceValue("AnyDroid_ShareView_Bg_1");
                        break;
                }
            }

            if (dic != null && dic.ContainsKey("text"))
            {
                if (dic["text"] is List<object> listtext)
                {
                    try
                    {
                        // An entry matches when its language code is contained in the lowercased
                        // culture, so "zh" matches "zh-cn". With no culture set, a code of "en"
                        // matches.
                        string lang = "en";
                        if (!string.IsNullOrEmpty(AndroidTransfer.Properties.Settings.Default.Culture))
                        {
                            lang = AndroidTransfer.Properties.Settings.Default.Culture.ToLower();
                        }
                        // Every entry is checked, so when several match, the text of the last one
                        // is kept.
                        foreach (var item in listtext)
                        {
                            var languageEntry = item as Dictionary<string, object>;
                            if (languageEntry != null && languageEntry.ContainsKey("language"))
                            {
                                var key = languageEntry["language"] as string;
                                if (!string.IsNullOrEmpty(key) && lang.Contains(key.ToLower()) && languageEntry.ContainsKey("text"))
                                {
                                    if (languageEntry["text"] is List<object> textlist)
                                    {
                                        if (textlist[(int)times] is string text)
                                        {
                                            ShareTitle = text;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Any failure, including an index past the end of a text list, clears the
                        // title even if an earlier entry had set it, so the local title below
                        // takes over.
                        ShareTitle = "";
                    }
                }
            }

            if (string.IsNullOrEmpty(ShareTitle))
            {
                switch (times)
                {
                    case 0:
                        ShareTitle = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("share_title_1");
                        break;
                    case 1:
                        ShareTitle = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("share_title_2");
                        break;
                    case 2:
                        ShareTitle = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("share_title_3");
                        break;
                    default:
                        ShareTitle = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("share_title_1");
                        break;
                }
            }
        }
    }
}
