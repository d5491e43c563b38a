/*
 * Shows a trial-limit offer for one "to Android" source type, fixed at construction. On Loaded it
 * reports the loaded state to ProgramCaches and reads FreeDays: an expired trial gets a discount
 * offer, otherwise the title and tip are set for the source type and a tracking event is sent. The
 * purchase button sends a label for the source type and opens the browser window. Unloaded reports
 * the state as false again.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel;
using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.Utilities.BrowserTool;
using ToolsHelper.SysLog;
using ToolsHelper;
using ToolsHelper.GoogleTracing;
using System.Windows.Media.Animation;
using AndroidTransfer.Utilities.URLManager;
using AndroidViewModel = AndroidTransfer.ViewModel.AndroidViewModel;

namespace AndroidTransfer.View.ViewControl.BuyOptimize.First
{
    /// <summary>
    /// Interaction logic for AndroidMoverNotFreeControl.xaml
    /// </summary>
    public partial class AndroidMoverNotFreeControl : UserControl
    {
        /// <summary>
        /// The source type is stored before InitializeComponent. It picks the texts on Loaded and
        /// the tracking label on purchase.
        /// </summary>
        public AndroidMoverNotFreeControl(AndroidViewModel.ToAndroidSourceType sourceType)
        {
            this.toAndroidSourceType = sourceType;
            InitializeComponent();
        }

        private readonly bool isCloneView = false;
        /// <summary>
        /// Set only in the constructor. Both switches below read it, one for the texts and one for
        /// the purchase label.
        /// </summary>
        private AndroidViewModel.ToAndroidSourceType toAndroidSourceType;

        #region 非主页购买按钮
        /// <summary>
        /// Each source type sends its own one-letter label. Any value not listed sends nothing, but
        /// the purchase page still opens.
        /// </summary>
        private void LincenseNowBtn_Click(object sender, RoutedEventArgs e)
        {
            // The labels are e, g, i, h, j and k for IOS, iTunes, iTunesBackup, iCloud,
            // iCloudBackup and Android. The iTunes action text has no trailing space while the
            // others do, and each is sent exactly as written, so the events stay apart by that
            // text as well as by the label.
            switch (toAndroidSourceType)
            {
                case AndroidViewModel.ToAndroidSourceType.IOS:
                    BrowserManager.SubmitUserBehiver("", "click to buy ", "e", "");
                    break;
                case AndroidViewModel.ToAndroidSourceType.iTunes:
                    BrowserManager.SubmitUserBehiver("", "click to buy", "g", "");
                    break;
                case AndroidViewModel.ToAndroidSourceType.iTunesBackup:
                    BrowserManager.SubmitUserBehiver("", "click to buy ", "i", "");
                    break;
                case AndroidViewModel.ToAndroidSourceType.iCloud:
                    BrowserManager.SubmitUserBehiver("", "click to buy ", "h", "");
                    break;
                case AndroidViewModel.ToAndroidSourceType.iCloudBackup:
                    BrowserManager.SubmitUserBehiver("", "click to buy ", "j", "");
                    break;
                case AndroidViewModel.ToAndroidSourceType.Android:
                    BrowserManager.SubmitUserBehiver("", "click to buy ", "k", "");
                    break;
            }

            // Runs for every source type, after the switch. Unlike the activation control, this
            // button does not touch IsHomeActiveClick.
            BrowserManager.getInstence().OpenBrowseWindow();
        }
        #endregion

        #region 加载和卸载绑定的全局对象

        /// <summary>
        /// SetVisibility(true) here is paired with SetVisibility(false) in Unloaded. With zero or
        /// negative FreeDays the trial is over: the discount offer replaces the not-available
        /// panel. Otherwise the trial-end host is hidden.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetVisibility(true);

            // FreeDays is read on every Loaded, not once in the constructor. If the same control
            // is loaded again after the trial runs out, it takes the expired branch. For example,
            // FreeDays 3 gives the per-source texts, while 0 or -1 gives the discount offer.
            ProgramValidTools programValidTools = ProgramValidTools.getInstance();

            if (programValidTools.FreeDays <= 0)
            {
                this.P_NotAviliableControl.Visibility = Visibility.Collapsed;
                // Each Loaded in the expired branch puts a new ExpiredDiscountControl into the
                // host, replacing whatever content it held. The source-type texts and the Ad annoy
                // event are skipped in this branch.
                this.P_TrialEndControl.Content = new ExpiredDiscountControl();
            }
            else
            {
                this.P_TrialEndControl.Visibility = Visibility.Collapsed;
                // A source type not listed here leaves the XAML texts as they are and sends no
                // event. Only the non-expired branch sends these events.
                switch (toAndroidSourceType)
                {
                    // For IOS only the tracking event is sent. Title and tip keep whatever the
                    // XAML gives them.
                    case AndroidViewModel.ToAndroidSourceType.IOS:
                        BrowserManager.SubmitUserBehiver("iOS to Android", "Ad annoy", "", "");
                        break;
                    case AndroidViewModel.ToAndroidSourceType.iTunes:
                        P_Title.Text = LanguageResManager.GetResourceValue("Android_Mover_View_iTunes_Title");
                        P_Tip.Text = LanguageResManager.GetResourceValue("Android_Mover_View_iTunes_Body");
                        BrowserManager.SubmitUserBehiver("iTunes Library to Android", "Ad annoy", "", "");
                        break;
                    case AndroidViewModel.ToAndroidSourceType.iTunesBackup:
                        P_Title.Text = LanguageResManager.GetResourceValue("Android_Mover_View_iTunesBackup_Title");
                        P_Tip.Text = LanguageResManager.GetResourceValue("Android_Mover_View_iTunesBackup_Body");
                        BrowserManager.SubmitUserBehiver("iTunes Backup to Android", "Ad annoy", "", "");
                        break;
                    case AndroidViewModel.ToAndroidSourceType.iCloud:
                        P_Title.Text = LanguageResManager.GetResourceValue("Android_Mover_View_iCloud_Title");
                        P_Tip.Text = LanguageResManager.GetResourceValue("Android_Mover_View_iCloud_Body");
                        BrowserManager.SubmitUserBehiver("iCloud to Android", "Ad annoy", "", "");
                        break;
                    case AndroidViewModel.ToAndroidSourceType.iCloudBackup:
                        P_Title.Text = LanguageResManager.GetResourceValue("Android_Mover_View_iCloudBackup_Title");
                        P_Tip.Text = LanguageResManager.GetResourceValue("Android_Mover_View_iCloudBackup_Body");
                        BrowserManager.SubmitUserBehiver("iCloud Backup to Android", "Ad annoy", "", "");
                        break;
                    case AndroidViewModel.ToAndroidSourceType.Android:
                        P_Title.Text = LanguageResManager.GetResourceValue("Android_Mover_View_Android_Title");
                        P_Tip.Text = LanguageResManager.GetResourceValue("Android_Mover_View_Android_Body");
                        BrowserManager.SubmitUserBehiver("Content to Android", "Ad annoy", "", "");
                        break;
                }
            }
        }

        /// <summary>
        /// Reports the unloaded state through the same helper, so every Loaded is matched by a
        /// false when the control leaves the tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SetVisibility(false);
        }

        /// <summary>
        /// Forwards the loaded state to ProgramCaches: true on Loaded, false on Unloaded.
        /// </summary>
        private void SetVisibility(bool load)
        {
            // The same call carries both states. The bool is passed through unchanged.
            AndroidTransfer.Utilities.ProgramCaches.getInstence().SetVisibility(load);
        }

        #endregion

    }
}
