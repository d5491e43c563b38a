/*
 * Shows the trial-expired panel. Load and the buy button report to BrowserManager under the
 * "expired" label, the buy button also opens the purchase page, and the activation button opens
 * PopupBuy. It has the same popup placement callback and RegistCompleteEvent relay as the other
 * buy panels.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.BrowserTool;

namespace AndroidTransfer.View.ViewControl.BuyOptimize.First
{
    /// <summary>
    /// TrialEndControl.xaml 的交互逻辑
    /// </summary>
    public partial class TrialEndControl : UserControl
    {
        public TrialEndControl()
        {
            InitializeComponent();
        }

        private void LincenseNowBtn_Click(object sender, RoutedEventArgs e)
        {
            // Tagged "c", unlike the "a", "b", "e" and "f" tags used by the other buy panels.
            BrowserManager.SubmitUserBehiver("expired", "Click to buy AnyTrans for Android", "c", "");
            BrowserManager.getInstence().OpenBrowseWindow();
        }

        private void ButtonActivity_Click(object sender, RoutedEventArgs e)
        {
            PopupBuy.IsOpen = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BrowserManager.SubmitUserBehiver("expired", "Ad annoy", "", "");
        }

        /// <summary>
        /// Returns one placement. With a popup 200 wide and a target 100 wide, x centres the popup
        /// over the target at -50, or is -150 when the culture contains "ar". y is minus the popup
        /// height, so the popup sits above the target.
        /// </summary>
        private CustomPopupPlacement[] SetCustomPopupPlacement(Size popupSize, Size targetSize, Point offset)
        {
            var placement1 = new CustomPopupPlacement()
            {
                Point = LanguageResManager.Culture.Contains("ar") ? new Point(-(popupSize.Width + targetSize.Width) / 2, -popupSize.Height) : new Point(-(popupSize.Width - targetSize.Width) / 2, -popupSize.Height),//传递偏移量给Class
                PrimaryAxis = PopupPrimaryAxis.None
            };
            return new CustomPopupPlacement[] { placement1 };
        }

        public event RegistCompleteHandle RegistCompleteEvent;

        public delegate void RegistCompleteHandle();

        /// <summary>
        /// Raises RegistCompleteEvent only when it has subscribers.
        /// </summary>
        private void OnRegistCompleted()
        {
            if (RegistCompleteEvent != null)
            {
                RegistCompleteEvent();
            }
        }
    }
}
