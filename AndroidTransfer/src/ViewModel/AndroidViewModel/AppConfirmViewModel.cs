/*
 * Shows an AppComfirmWindow of a given type from a background thread. While it runs, the
 * device-status-window flag in ProgramCaches is cleared. When the window's IsResult is true, Show
 * runs again on a new thread, so the dialog reappears until it yields false.
 */
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.AndroidControl;
using System.Threading;
using System.Windows;

namespace AndroidTransfer.ViewModel.AndroidViewModel
{
    public class AppConfirmViewModel : ViewModelBase
    {
        /// <summary>
        /// Passed unchanged to AppComfirmWindow on every showing.
        /// </summary>
        private int _type;
        public AppConfirmViewModel(int type)
        {
            this._type = type;
        }
        public void Show()
        {
            var thread = new Thread(() =>
            {
                ProgramCaches.getInstence().IsOpenDeviceStatusWindow = false;
                // Waits 500 ms after clearing the flag before opening the window.
                Thread.Sleep(500);
                bool result = false;
                if(Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        AppComfirmWindow appComfirmWindow = new AppComfirmWindow(this._type);
                        ToolsHelperView.OpenTipsWindow(appComfirmWindow, "");
                        result = appComfirmWindow.IsResult;
                    });
                }
                // The flag is restored even when no window was shown; in that case result stays
                // false and the repetition ends.
                ProgramCaches.getInstence().IsOpenDeviceStatusWindow = true;
                if (result)
                {
                    Show();
                }
            });

            thread.Name = ("AppConfirmThread");
            // Background thread, so an open confirmation loop does not keep the process alive.
            thread.IsBackground = (true);
            thread.Start();
        }
    }
}
