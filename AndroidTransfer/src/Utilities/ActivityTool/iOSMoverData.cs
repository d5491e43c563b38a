/*
 * Holds the texts and links for a completion prompt. The constructor reads the subtitle,
 * description and button text from LanguageResManager once, so a later language change shows only
 * in a new instance. It also appends three fixed links. ViewTitle is never set here and stays
 * empty unless a caller assigns it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities.ActivityTool
{
    /// <summary>
    /// iOS Mover 数据类
    /// </summary>
    public class iOSMoverData
    {
        private string _btnContent = "";
        private string _viewTitle = "";
        private string _viewSubTitle = "";
        private string _viewDescription = "";

        /// <summary>
        /// Starts as an empty, non-null list, and the constructor appends to it, so a fresh
        /// instance holds exactly three entries. The setter may replace it with any list, including
        /// null.
        /// </summary>
        private List<string> _iOSMoverURLs=new List<string> ();

        public iOSMoverData()
        {
            ViewSubTitle = LanguageResManager.GetResourceValue("MoveToiOS_CompleteActivity_SubTitle");
            ViewDescription = LanguageResManager.GetResourceValue("MoveToiOS_CompleteActivity_Description");
            BtnContent = LanguageResManager.GetResourceValue("MoveToiOS_CompleteActivity_BtnTitle");

            // The three links differ only in their "adc" query value and are stored in this order.
            IOSMoverURLs.Add("https://www.vendor.example/landing/ios-mover-adv.htm?adc=11FXG8J98KL");
            IOSMoverURLs.Add("https://www.vendor.example/landing/ios-mover-adv.htm?adc=21FXG8J98KL");
            IOSMoverURLs.Add("https://www.vendor.example/landing/ios-mover-adv.htm?adc=35FXG8J98KL");
        }

        /// <summary>
        /// Button 的显示内容
        /// </summary>
        public string BtnContent
        {
            get { return _btnContent; }
            set { _btnContent = value; }
        }

        /// <summary>
        /// 标题
        /// </summary>
        public string ViewTitle
        {
            get { return _viewTitle; }
            set { _viewTitle = value; }
        }

        /// <summary>
        /// 副标题
        /// </summary>
        public string ViewSubTitle
        {
            get { return _viewSubTitle; }
            set { _viewSubTitle = value; }
        }

        /// <summary>
        /// 描述
        /// </summary>
        public string ViewDescription
        {
            get { return _viewDescription; }
            set { _viewDescription = value; }
        }

        /// <summary>
        /// iOSMoverURLs
        /// </summary>
        public List<string> IOSMoverURLs {
            get { return _iOSMoverURLs; }
            set
            {
                _iOSMoverURLs = value;
            }
        }

    }
}
