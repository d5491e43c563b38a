using System.Diagnostics;
using System.Linq;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.BrowserTool;
using AndroidTransfer.View.WindowView;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    /// <summary>
    /// Browser choice for the buy page: lists the local browsers in the window and opens the
    /// page in the one the user clicks.
    /// </summary>
    public class ChooseBrowserViewModel : ViewModelBase
    {
        public ChooseBrowserWindow chooseBrowseWindow;

        public void LoadBrowseInfo()
        {
            BrowserManager manager = BrowserManager.getInstence();
            if (manager.LocalBrowsers.Count == 0)
            {
                manager.GetLocalBrowsers();
            }
            if (this.chooseBrowseWindow != null)
            {
                this.chooseBrowseWindow.Lv.ItemsSource = manager.LocalBrowsers;
            }
        }

        /// <summary>
        /// Opens the buy page in the checked browser (the default browser when none is checked)
        /// and closes the window.
        /// </summary>
        public void OpenBrowseCommandMethod1()
        {
            string url = LanguageResManager.GetSoftwordBuyUrl();
            BrowserInfo browser = BrowserManager.getInstence().LocalBrowsers.FirstOrDefault(b => b.IsSelected);
            BrowserManager.SubmitUserBehiver("", "click to choose browser", browser?.Name ?? "", "");
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    if (browser != null)
                    {
                        Process.Start(browser.ExePath, url);
                    }
                    else
                    {
                        ToolsHelperView.OpenWebPage(url);
                    }
                }
                catch (System.Exception ex)
                {
                    LogMessager.WriteInfo("Open buy page failed:" + ex.Message);
                    ToolsHelperView.OpenWebPage(url);
                }
            }
            this.chooseBrowseWindow?.Close();
        }
    }
}
