/*
 * Completion screen shown after a transfer to iOS. On load it fills the subtitle, description and
 * button text from the shared iOSMoverData, then picks the link that the button opens. If an
 * earlier load already chose a link, it is taken from ProgramCaches. Otherwise, when several links
 * exist, one is picked at random, cached in ProgramCaches and written to the config plist so later
 * loads reuse it. The button's text block registers itself when it loads, so its text is set
 * whichever Loaded event runs first. The title's top margin shrinks as the control grows taller.
 */
using AndroidTransfer.Utilities.ActivityTool;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using ToolsHelper;
using ToolsHelper.Plist;
using System.Collections.Generic;
using System.Linq;
using AndroidTransfer.Utilities;
using CloudModernUI.Windows.Controls;
using System.Windows.Media.Animation;
using AndroidTransfer.Controls;

namespace AndroidTransfer.View.ViewControl.AndroidControl.TransferCompleteControl
{
    /// <summary>
    /// ToiOSCompleteControl.xaml 的交互逻辑
    /// </summary>
    public partial class ToiOSCompleteControl : UserControl
    {
        /// <summary>
        /// Millisecond tick count, used only to seed Random when seeding from a new Guid throws.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int GetTickCount();

        /// <summary>
        /// Button text block captured by TextBlock_Loaded; it stays null until that handler runs.
        /// </summary>
        private TextBlock _btnTextBlock = null;
        /// <summary>
        /// Link opened by the button; it stays empty until UserControl_Loaded chooses one, and a
        /// click does nothing while it is empty.
        /// </summary>
        private string _atGiftsURL = "";
        public ToiOSCompleteControl()
        {
            InitializeComponent();
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The top margin drops by 1 for every 4 pixels of height above 580: a height of 580
            // gives 100, 780 gives 50 and 980 gives 0, and heights below 580 give more than 100.
            double tmp = 100 - (e.NewSize.Height - 580) * 0.25;
            TitleContent.Margin = new Thickness(0, tmp, 0, 0);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_atGiftsURL))
            {
                ToolsHelperView.OpenWebPage(_atGiftsURL);
            }
        }

        /// <summary>
        /// 控件加载Loaded消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            iOSMoverData iOSMoverData = ActivityHelp.getInstence().iOSMoverInfo;
            txtViewSubTitle.Text = iOSMoverData.ViewSubTitle;
            txtViewContent.Text = iOSMoverData.ViewDescription;

            if (_btnTextBlock != null)
            {
                _btnTextBlock.Text = iOSMoverData.BtnContent;
            }
            // A link already cached for this run wins, so reloading the control does not switch to
            // a different link.
            if (string.IsNullOrEmpty(ProgramCaches.getInstence().MoverActivityURL))
            {
                RandomNextURl(iOSMoverData);
            }
            else
            {
                _atGiftsURL = ProgramCaches.getInstence().MoverActivityURL;
            }
        }

        private void RandomNextURl(iOSMoverData iOSMoverData)
        {
            // With a single link there is nothing to choose, and that link is neither cached nor
            // saved; the list is expected to hold at least one link.
            if (iOSMoverData.IOSMoverURLs.Count > 1)
            {
                int randomkey = genrandomkey(iOSMoverData.IOSMoverURLs.Count);
                if (randomkey < iOSMoverData.IOSMoverURLs.Count)
                {
                    _atGiftsURL = iOSMoverData.IOSMoverURLs[randomkey];
                }
                else if (randomkey == iOSMoverData.IOSMoverURLs.Count)
                {
                    _atGiftsURL = iOSMoverData.IOSMoverURLs[randomkey - 1];
                }
                else
                {
                    _atGiftsURL = iOSMoverData.IOSMoverURLs.First();
                }

                // Caching the choice makes the next UserControl_Loaded take the cached branch.
                ProgramCaches.getInstence().MoverActivityURL = _atGiftsURL;

                SaveActivityLink(_atGiftsURL);
            }
            else
            {
                _atGiftsURL = iOSMoverData.IOSMoverURLs.First();
            }
        }

        //存储活动链接到文件中
        private void SaveActivityLink(string activityURL)
        {
            // Nothing is saved when the config file does not exist, and read or write errors are
            // swallowed so the screen still shows.
            if (File.Exists(ToolsHelper.RegisterInfo.SoftwareInfo.CalrivioConfigPath))
            {
                object plist = null;
                Dictionary<string, object> dict = null;

                try
                {
                    plist = PListReadWrite.readPlist(ToolsHelper.RegisterInfo.SoftwareInfo.CalrivioConfigPath);
                    if ((plist != null) && plist is Dictionary<string, object>)
                    {
                        dict = plist as Dictionary<string, object>;
                        // An ActivityURL already in the file is kept and not overwritten.
                        if (!dict.ContainsKey("ActivityURL"))
                        {
                            dict.Add("ActivityURL", activityURL);
                        }
                    }

                    PListReadWrite.writeBinary(dict, ToolsHelper.RegisterInfo.SoftwareInfo.CalrivioConfigPath);
                }
                catch (Exception)
                {
                }
            }
        }

        #region 生成随机数

        private int genrandomkey(int max)
        {
            int result = 0;
            try
            {
                Guid guid = Guid.NewGuid();
                // Seeding from a fresh Guid's hash gives a different sequence on each call, even
                // when calls fall within the same clock tick.
                result = new Random(guid.GetHashCode()).Next();
                guid = Guid.Empty;
            }
            catch
            {
                result = new Random(GetTickCount()).Next();
            }

            // Next() never returns a negative number, so the result lies in 0..max-1; for example,
            // 1234567 % 3 gives index 1.
            return result % max;
        }

        #endregion

        /// <summary>
        /// 获取【立即前往】按钮文本控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            // Kept so UserControl_Loaded can put the button text into it; the text is also set here
            // in case UserControl_Loaded has already run.
            _btnTextBlock = sender as TextBlock;
            if (_btnTextBlock != null)
            {
                _btnTextBlock.Text = ActivityHelp.getInstence().iOSMoverInfo.BtnContent;
            }
        }
    }
}
