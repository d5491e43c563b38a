/*
 * Shows either a trial-ended offer or a notice that the feature is not available in the free
 * trial, chosen once at load from the free days left in ProgramValidTools. In the notice branch,
 * the title and step-two text and image switch to clone variants when the constructor flag is set.
 * Tracking is reported under "clone device" or "android mover", and the activation popup and its
 * completion relay are wired up. The trial-ended branch only hosts an ExpiredDiscountControl.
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
    /// NotAvailableWithFreeTrialControl.xaml 的交互逻辑
    /// </summary>
    public partial class NotAvailableWithFreeTrialControl : UserControl
    {
        /// <summary>
        /// Set once in the constructor; it selects the clone texts and the tracking labels.
        /// </summary>
        private bool isCloneView;

        public NotAvailableWithFreeTrialControl(bool isClone)
        {
            isCloneView = isClone;
            InitializeComponent();
        }

        private void ButtonActivity_Click(object sender, RoutedEventArgs e)
        {
            PopupBuy.IsOpen = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Zero or negative free days means the trial is over. For example, FreeDays 0 hides
            // the notice and puts the discount control into P_TrialEndControl.
            if (ProgramValidTools.getInstance().FreeDays <= 0)//试用期结束
            {
                P_NotAviliableControl.Visibility = Visibility.Collapsed;
                P_TrialEndControl.Content = new ExpiredDiscountControl();
            }
            else
            {
                P_TrialEndControl.Visibility = Visibility.Collapsed;
                // Only the title, the step-two image and the step-two text differ for the clone
                // view; everything else keeps what the XAML defines.
                if (isCloneView)
                {
                    P_Title.Text = LanguageResManager.GetResourceValue("Annoy_NotAvailable_Title_Clone");
                    P_Step2_IMG.Source = LanguageResManager.GetImageSourceValue("Hass_NotAvailable2_1");
                    P_Step2_Text.Text = LanguageResManager.GetResourceValue("Annoy_NotAvailable_Description2_Clone");
                }
                BrowserManager.SubmitUserBehiver(isCloneView ? "clone device" : "android mover", "Ad annoy", "", "");
                RegisterControl.RegistCompleteEvent += new ActivationControl.RegistCompleteHandle(OnRegistCompleted);
                PopupBuy.PlacementTarget = WrapPanelBuy;//设定Popup的PositionTarget
                PopupBuy.CustomPopupPlacementCallback += new CustomPopupPlacementCallback(SetCustomPopupPlacement);//设定Popup位置关系 
            }
        }

        /// <summary>
        /// Uses the same offset math as the other buy popups: centred above the target, or shifted
        /// one more target width to the left when the culture contains "ar".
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
        /// Passes the activation control's completion on to any subscribers of RegistCompleteEvent.
        /// </summary>
        private void OnRegistCompleted()
        {
            if (RegistCompleteEvent != null)
            {
                RegistCompleteEvent();
            }
        }

        private void LincenseNowBtn_Click(object sender, RoutedEventArgs e)
        {
            // The buy click is tagged "f" for the clone view and "e" otherwise.
            BrowserManager.SubmitUserBehiver(isCloneView ? "clone device" : "android mover", "Click to buy AnyTrans for Android", isCloneView ? "f" : "e", "");
            BrowserManager.getInstence().OpenBrowseWindow();
        }
    }
}
