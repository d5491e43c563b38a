/*
 * Shows the expired-licence discount view. It fills a title and a body, each built from three
 * runs, out of localized templates, and refills them when the language changes. It reports its
 * loaded state to ProgramCaches and opens the browse window in discount mode when the buy button
 * is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.Utilities.BrowserTool;
using ToolsHelper.GoogleTracing;
using ToolsHelper.SysLog;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.View.ViewControl.BuyOptimize.First
{
    /// <summary>
    /// ExpiredDiscountControl.xaml 的交互逻辑
    /// </summary>
    public partial class ExpiredDiscountControl : UserControl
    {
        public ExpiredDiscountControl()
        {
            InitializeComponent();
            InitTBText();
        }

        #region 加载和卸载绑定的全局对象

        /// <summary>
        /// Reports the visible state, then subscribes to language updates so both texts are
        /// refilled.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetVisibility(true);
            BrowserManager.SubmitUserBehiver("expired", "Ad annoy", "", "");
            RadioNotification.getInstence().UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(ExpiredDiscountControl_UpdateLanguageEvent);
        }

        private void ExpiredDiscountControl_UpdateLanguageEvent()
        {
            InitTBText();
        }

        private void InitTBText()
        {
            InitTitleText();
            InitBodyText();
        }

        private void InitTitleText()
        {
            // The template's {0} is replaced by "+" and the text is split there. For example,
            // "Your {0} expired" gives "Your " and " expired", and the keyword goes between them.
            // A template without {0} yields one part; indexing the second part then throws and is
            // swallowed, so the third run keeps its earlier text.
            string[] arrTitle = string.Format(LanguageResManager.GetResourceValue("Expired_View_Title"), "+").Split('+');

            try
            {
                Title_Run_1.Text = arrTitle[0];
                Title_Run_2.Text = LanguageResManager.GetResourceValue("Expired_View_Title_Keyword");
                Title_Run_3.Text = arrTitle[1];
            }
            catch (Exception)
            {
            }
        }

        private void InitBodyText()
        {
            string[] arrBody = string.Format(LanguageResManager.GetResourceValue("Expired_View_Body"), "+").Split('+');

            try
            {
                Body_Run_1.Text = arrBody[0];
                Body_Run_2.Text = LanguageResManager.GetResourceValue("Expired_View_Body_Keyword");
                Body_Run_3.Text = arrBody[1];
            }
            catch (Exception)
            {
            }
        }

        private void LincenseNowBtn_Click(object sender, RoutedEventArgs e)
        {
            BrowserManager.SubmitUserBehiver("expired", "Click to buy AnyTrans for Android", "c", "");

            //进入优惠界面
            ProgramCaches.getInstence().IsDiscountView = true;

            BrowserManager.getInstence().OpenBrowseWindow();

            ProgramCaches.getInstence().IsDiscountView = false;
        }


        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SetVisibility(false);
        }

        /// <summary>
        /// Passes true from Loaded and false from Unloaded, so ProgramCaches follows whether this
        /// view is shown.
        /// </summary>
        private void SetVisibility(bool load)
        {
            AndroidTransfer.Utilities.ProgramCaches.getInstence().SetVisibility(load);
        }

        #endregion
    }
}
