using System;
using AndroidTransfer.Utilities.BrowserTool;

namespace AndroidTransfer.Utilities.URLManager
{
    /// <summary>
    /// The web addresses the buy, activation and driver screens open or download.
    /// </summary>
    public class URLManagerHelper
    {
        /// <summary>The Android USB driver package (a 7z archive) that InstallDriverTool downloads.</summary>
        public static string url_AndroidDriver = "https://dl.vendor.example/android/driver.7z";

        private static URLManagerHelper _instance;

        public static URLManagerHelper GetInstance()
        {
            if (_instance == null)
            {
                _instance = new URLManagerHelper();
            }
            return _instance;
        }

        /// <summary>True while the buy page was opened from the activity (offer) control of the home page.</summary>
        public bool IsHomeActiveClick { get; set; }

        /// <summary>
        /// Opens the buy page (in the browser the user picks when several are installed).
        /// </summary>
        public void OpenBuyURL(bool isFromBuyPage = false)
        {
            BrowserManager.SubmitUserBehiver("Buy", isFromBuyPage ? "BuyPage" : (IsHomeActiveClick ? "HomeActivity" : "Other"));
            BrowserManager.getInstence().OpenBrowseWindow();
        }

        /// <summary>
        /// The page that explains why a licence code was refused, for that code.
        /// </summary>
        public string GetIllegalCodeURL(string code)
        {
            return "https://www.vendor.example/support/illegal-code.htm?code=" + Uri.EscapeDataString(code ?? string.Empty);
        }
    }
}
