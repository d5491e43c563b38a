/*
 * Runs a looping "moving" wait animation on this control's Margin. StartWaitAnimation builds one
 * storyboard on the UI thread, and its Completed handler restarts it while _isAnimation is true,
 * or tears it down once the flag is cleared. On Loaded the control registers itself with an
 * iTunesDownloadViewModel, removes the main window's top border, and keeps the background border
 * and image at the control's width.
 */
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AndroidTransfer.View.CustomControl
{
    /// <summary>
    /// iTunesDownLoadControl.xaml 的交互逻辑
    /// </summary>
    public partial class iTunesDownLoadControl : UserControl
    {
        private bool _isAnimation = false;

        public bool IsAnimation
        {
            get { return _isAnimation; }
            set { _isAnimation = value; }
        }

        /// <summary>
        /// Non-null while a loop is active; this stops StartWaitAnimation from creating a second
        /// storyboard.
        /// </summary>
        private Storyboard _moveStoryboard = null;

        public iTunesDownLoadControl()
        {
            InitializeComponent();
        }

        public void StopWaitAnimation()
        {
            // Clears the flag only: the current pass runs to its end, up to 1.4 s, before the
            // Completed handler removes the storyboard.
            if (_isAnimation)
            {
                _isAnimation = false;
            }
        }
        public void StartWaitAnimation()
        {
            if (Application.Current == null)
            {
                return;
            }
            // Invoke is synchronous and marshals to the UI thread, so this can be called from a
            // worker thread and the fields are only touched there.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _isAnimation = true;
                // If a loop already exists, only the flag is set again, which cancels a pending
                // stop before the current pass ends.
                if (_moveStoryboard == null)
                {
                    _moveStoryboard = new Storyboard();

                    // No From value is given, so each pass animates from the current margin to a
                    // left margin of 340 over 1.4 s.
                    ThicknessAnimation albumAnimation = new ThicknessAnimation(new Thickness(340, 0, 0, 0), new Duration(TimeSpan.FromSeconds(1.4)));
                    Storyboard.SetTargetProperty(albumAnimation, new PropertyPath(FrameworkElement.MarginProperty));

                    _moveStoryboard.Children.Add(albumAnimation);
                    // With Stop, the margin goes back to its base value after each pass, so every
                    // restart moves from the original position again.
                    _moveStoryboard.FillBehavior = FillBehavior.Stop;
                    _moveStoryboard.Completed += MoveStoryboard_Completed;
                    // No target name is set, so Begin(this) applies the margin animation to this
                    // control itself.
                    _moveStoryboard.Begin(this);
                }
            });

        }

        /// <summary>
        /// While the flag is set, the existing storyboard is begun again for another pass.
        /// Otherwise the handler is detached and the field cleared, so the next
        /// start builds afresh.
        /// </summary>
        private void MoveStoryboard_Completed(object sender, EventArgs e)
        {
            if (_isAnimation)
            {
                _moveStoryboard.Begin(this);
            }
            else
            {
                _isAnimation = false;
                _moveStoryboard.Completed -= MoveStoryboard_Completed;
                _moveStoryboard.Stop();
                _moveStoryboard = null;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // The view is handed over only when the DataContext is an iTunesDownloadViewModel.
            if (this.DataContext is iTunesDownloadViewModel)
            {
                (this.DataContext as iTunesDownloadViewModel).iTunesDownloadView = this;
            }
            HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
            if (mainVM != null)
            {
                mainVM.TopBorderThickness = new Thickness(0);
            }
        }
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double widthResult = e.NewSize.Width;
            double heightResult = e.NewSize.Height;

            // Only the width follows the control; the height values taken from the event are not
            // applied.
            this.BgBorder.Width = widthResult;
            this.BgImg.Width = widthResult;
        }
    }
}
