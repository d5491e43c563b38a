/*
 * Shows the result panel after a transfer finishes. At load it reads the success count from
 * ResultDataManager and the free items left from ProgramValidTools. If free items remain, it shows
 * a title built from both counts and resets the success count; otherwise it embeds an
 * ItemRunOutControl in first mode. When registration completes inside that embedded control, the
 * transfer view is closed through the main window. Load and unload also update the shared
 * visibility state in ProgramCaches.
 */
using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.BrowserTool;

namespace AndroidTransfer.View.ViewControl.BuyOptimize.First
{
    /// <summary>
    /// TransferCompleteControl.xaml 的交互逻辑
    /// </summary>
    public partial class TransferCompleteControl : UserControl
    {
        public TransferCompleteControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The success count captured at load, before the shared counter is reset; it supplies the
        /// title keywords.
        /// </summary>
        private int _successCount;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetVisibility(true);
            var resultManager = ToolsHelper.ResultData.ResultDataManager.getInstence();
            _successCount = resultManager.SuccessCount;
            int freeItemCount = ProgramValidTools.getInstance().FreeItems;
            if (freeItemCount > 0)
            {
                BrowserManager.SubmitUserBehiver("completed", "Ad annoy", "", "");
                // The value was already copied to _successCount, so the shared counter starts
                // again from zero while this title still shows the old count.
                resultManager.SuccessCount = 0;
                UseFreeItemPanel.Visibility = Visibility.Visible;
                NoFreeItemControl.Visibility = Visibility.Collapsed;
                string txt = "";
                // Four titles cover one-or-fewer versus several successes, crossed with exactly
                // one versus more free items left. For example, 3 successes and 1 free item pick
                // Title3 with the keywords "3" and "1".
                if (_successCount <= 1)//一个
                {
                    if (freeItemCount == 1)//剩余一个
                        txt = LanguageResManager.GetResourceValue("Annoy_CompleteControl_Title1");
                    else txt = LanguageResManager.GetResourceValue("Annoy_CompleteControl_Title2");
                }
                else //多个
                {
                    if (freeItemCount == 1)//剩余一个
                        txt = LanguageResManager.GetResourceValue("Annoy_CompleteControl_Title3");
                    else txt = LanguageResManager.GetResourceValue("Annoy_CompleteControl_Title4");
                }
                UITools.SetKeyWordsTextBlock(txtTitle, txt, new string[] { _successCount.ToString(), freeItemCount.ToString() });
                // Also logs the ad view to the analytics library under the BUY category.
                ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.BUY, "Ad annoy", "1");
            }
            else
            {
                // SuccessCount is not reset on this path, so the embedded control's Loaded can
                // still read it for its own title.
                ItemRunOutControl itemRunOutControl = new ItemRunOutControl(isnoquoteFirst: true);
                itemRunOutControl.RegistCompleteEvent += new ItemRunOutControl.RegistCompleteHandle(OnRegistCompleted);
                itemRunOutControl.txtSubTitle.Text = LanguageResManager.GetResourceValue("Annoy_TransferComplete_SubTitle_2");
                NoFreeItemControl.Content = itemRunOutControl;
                UseFreeItemPanel.Visibility = Visibility.Collapsed;
                NoFreeItemControl.Visibility = Visibility.Visible;
            }
        }

        private void OnRegistCompleted()
        {
            ProgramCaches cache = ProgramCaches.getInstence();
            if (cache.MainWindowObject != null)
            {
                // Both arguments are passed as false; the call is skipped when no main window is
                // cached.
                cache.MainWindowObject.CloseTransferControlView(false, false);
            }
        }

        private void ViewFile_Click(object sender, RoutedEventArgs e)
        {
            BrowserManager.SubmitUserBehiver("", "click to view data", "", "");
        }

        private void TransferMore_Click(object sender, RoutedEventArgs e)
        {
            BrowserManager.SubmitUserBehiver("", "click to explore more", "", "");
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SetVisibility(false);
        }

        private void SetVisibility(bool load)
        {
            ProgramCaches.getInstence().SetVisibility(load);
        }
    }
}
