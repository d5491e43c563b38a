/*
 * Shows the panel for when free items have run out, with a buy button that opens the purchase page
 * and an activation popup placed above the buy area. Loads and clicks are reported through
 * BrowserManager under "noquota-first" or "noquota-again", chosen by the constructor flag. While
 * loaded, the control sets the shared visibility state in ProgramCaches. It passes the activation
 * control's registration completion on through its own RegistCompleteEvent so a host can react.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.BrowserTool;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AndroidTransfer.View.ViewControl.BuyOptimize.First
{
    /// <summary>
    /// ItemRunOutControl.xaml 的交互逻辑
    /// </summary>
    public partial class ItemRunOutControl : UserControl
    {
        /// <summary>
        /// Set once in the constructor; it picks the tracking labels and decides whether Loaded
        /// replaces the title and subtitle.
        /// </summary>
        private bool isNoquoteFirstControl;

        public ItemRunOutControl(bool isnoquoteFirst=false)
        {
            isNoquoteFirstControl = isnoquoteFirst;
            InitializeComponent();
        }

        private void LincenseNowBtn_Click(object sender, RoutedEventArgs e)
        {
            // The buy click is tagged "a" in first mode and "b" otherwise, and is reported before
            // the purchase page opens.
            BrowserManager.SubmitUserBehiver(isNoquoteFirstControl ? "noquota-first" : "noquota-again", "Click to buy AnyTrans for Android", isNoquoteFirstControl ? "a" : "b", "");
            BrowserManager.getInstence().OpenBrowseWindow();

        }

        private void ButtonActivity_Click(object sender, RoutedEventArgs e)
        {
            PopupBuy.IsOpen = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetVisibility(true);
            // Completion inside the popup's activation control is passed to OnRegistCompleted,
            // which raises this control's own event.
            RegisterControl.RegistCompleteEvent += new ActivationControl.RegistCompleteHandle(OnRegistCompleted);
            PopupBuy.PlacementTarget = WrapPanelBuy;//设定Popup的PositionTarget
            PopupBuy.CustomPopupPlacementCallback += new CustomPopupPlacementCallback(SetCustomPopupPlacement);//设定Popup位置关系

            BrowserManager.SubmitUserBehiver(isNoquoteFirstControl ? "noquota-first" : "noquota-again", "Ad annoy", "", "");
            if (isNoquoteFirstControl)
            {
                // With a success count of at most one the singular title is used, otherwise
                // Title1. For example, a count of 3 picks Title1 and passes the keyword "3" to
                // SetKeyWordsTextBlock.
                int successCount = ToolsHelper.ResultData.ResultDataManager.getInstence().SuccessCount;
                string txt = LanguageResManager.GetResourceValue("Annoy_ItemRunOut_First_Title1");
                if (successCount <= 1)
                {
                    txt = LanguageResManager.GetResourceValue("Annoy_ItemRunOut_First_Title");
                }
                UITools.SetKeyWordsTextBlock(txtTitle, txt, new string[] { successCount.ToString() });
                txtSubTitle.Text = LanguageResManager.GetResourceValue("Annoy_ItemRunOut_First_Tip");
            }
        }

        /// <summary>
        /// Returns one placement that centres the popup horizontally over the target and puts it
        /// directly above. With a popup 200 wide and a target 100 wide, x is -(200-100)/2 = -50 and
        /// y is minus the popup height. When the culture string contains "ar", x is -(200+100)/2 =
        /// -150 instead.
        /// </summary>
        private CustomPopupPlacement[] SetCustomPopupPlacement(Size popupSize, Size targetSize, System.Windows.Point offset)
        {
            var placement1 = new CustomPopupPlacement()
            {
                Point = LanguageResManager.Culture.Contains("ar") ? new System.Windows.Point(-(popupSize.Width + targetSize.Width) / 2, -popupSize.Height) : new System.Windows.Point(-(popupSize.Width - targetSize.Width) / 2, -popupSize.Height),//传递偏移量给Class
                PrimaryAxis = PopupPrimaryAxis.None
            };
            return new CustomPopupPlacement[] { placement1 };
        }

        public event RegistCompleteHandle RegistCompleteEvent;

        public delegate void RegistCompleteHandle();

        /// <summary>
        /// Raises RegistCompleteEvent only when it has at least one subscriber.
        /// </summary>
        private void OnRegistCompleted()
        {
            if (RegistCompleteEvent != null)
            {
                RegistCompleteEvent();
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SetVisibility(false);
        }

        /// <summary>
        /// Called with true on load and false on unload, so the cached state follows whether this
        /// control is on screen.
        /// </summary>
        private void SetVisibility(bool load)
        {
            ProgramCaches.getInstence().SetVisibility(load);
        }
    }
}
