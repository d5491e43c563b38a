using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.View.CustomControl.ProgressControl
{
    /// <summary>
    /// Built-in waiting animation of the transfer pages (a skin may bring its own with the same
    /// StartWaitAnimation/StopWaitAnimation methods): a running bar while the transfer waits.
    /// </summary>
    public class CommonProgress : UserControl
    {
        private readonly ProgressBar _waitBar = new ProgressBar { Width = 120, Height = 4, Visibility = Visibility.Hidden };

        public CommonProgress()
        {
            this.Content = this._waitBar;
        }

        public void StartWaitAnimation()
        {
            this._waitBar.IsIndeterminate = true;
            this._waitBar.Visibility = Visibility.Visible;
        }

        public void StopWaitAnimation()
        {
            this._waitBar.IsIndeterminate = false;
            this._waitBar.Visibility = Visibility.Hidden;
        }
    }
}
