/*
 * Checks through an HttpDocument whether SD card permission is in place and reports through
 * CheckISSetSdCardCompleteEvent. It reports 0 when permission is granted and -1 when the user
 * declines to retry. When permission is missing, it shows OpenSdCardWindow on the UI thread. If
 * the window's isResult is true, it runs the check again. With a null HttpDocument nothing happens
 * and no event is raised.
 */
using AdHttpCommLibrary.Communicate.Document;
using AndroidTransfer.View.WindowView;

namespace AndroidTransfer.Utilities.Android
{
    public class SetSdCardPermissionManager
    {
        private HttpDocument _httpDocument;

        public event CheckISSetSdCardCompleteHandler CheckISSetSdCardCompleteEvent;

        public SetSdCardPermissionManager(HttpDocument httpDocument)
        {
            _httpDocument = httpDocument;
        }

        public void CheckIsSetSdCard()
        {
            if (_httpDocument != null)
            {
                if (!_httpDocument.CheckSDPermission())
                {
                    // Dispatcher.Invoke blocks the calling thread until the dialog flow inside has
                    // finished, so the event below fires before this method returns.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        //是否需要重试弹框
                        OpenSdCardWindow SdCardWindow = new OpenSdCardWindow();
                        ToolsHelperView.OpenTipsWindow(SdCardWindow, "");
                        if (SdCardWindow.isResult)
                        {
                            // Each retry runs inside the current dispatcher call, opening another
                            // dialog while permission is still missing, until the check passes or
                            // the user declines.
                            CheckIsSetSdCard();
                        }
                        else
                        {
                            if (CheckISSetSdCardCompleteEvent != null)
                            {
                                CheckISSetSdCardCompleteEvent(-1);
                            }
                        }
                    });
                }
                else
                {
                    if (CheckISSetSdCardCompleteEvent != null)
                    {
                        CheckISSetSdCardCompleteEvent(0);
                    }
                }
            }
        }
        /// <summary>
        /// A handler invoked without an argument receives -1.
        /// </summary>
        public delegate void CheckISSetSdCardCompleteHandler(int type = -1);
    }
}
