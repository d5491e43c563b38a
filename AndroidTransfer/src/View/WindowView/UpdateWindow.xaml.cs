/*
 * Update dialog that, when opened from the menu, registers itself on the UpdateViewModel in
 * DataContext. It then starts a manual update query and shows a spinning wait image. StopAnimation
 * can be called from any thread to end the spinner. The window width follows either the button row
 * or the message border. Height changes are animated to match the content panel.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using AndroidTransfer.ViewModel.WindowViewModel;
using CloudModernUI.Windows.Controls;

namespace AndroidTransfer.View.WindowView
{
    public partial class UpdateWindow : ModernWindow
    {
        /// <summary>
        /// Kept so StopAnimation can stop and remove the same storyboard. It is null when no
        /// spinner is running.
        /// </summary>
        private Storyboard rotateStoryboard;
        private bool _isFromMenu;

        public UpdateWindow()
        {
            InitializeComponent();
        }

        public UpdateWindow(bool fromMenu)
        {
            _isFromMenu = fromMenu;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isFromMenu)
            {
                return;
            }

            UpdateViewModel viewModel = DataContext as UpdateViewModel;
            if (viewModel != null)
            {
                // The view model gets this window before the query starts, so it can call back
                // into it.
                viewModel.updateFrm = this;
                viewModel.ManualGetSoftwareUpdateInfo();
            }
            StartWaitAnimation();
        }

        private void topCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        public void StartWaitAnimation()
        {
            WaitImg.Visibility = Visibility.Visible;
            rotateStoryboard = new Storyboard();
            // One full turn each second. The property path requires WaitImg's RenderTransform to
            // expose an Angle property.
            DoubleAnimation rotation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
            Storyboard.SetTarget(rotation, WaitImg);
            Storyboard.SetTargetProperty(rotation, new PropertyPath("RenderTransform.Angle"));
            rotateStoryboard.Children.Add(rotation);
            rotateStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            // SnapshotAndReplace replaces any earlier rotation on the image. Passing true makes
            // the storyboard controllable, which the Stop and Remove calls in StopAnimation rely
            // on.
            WaitImg.BeginStoryboard(rotateStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        public void StopAnimation()
        {
            // Returns quietly when no application object exists, so the dispatcher is never
            // reached then.
            if (Application.Current == null)
            {
                return;
            }

            // Invoke runs the body on the UI thread and blocks until it finishes. Calling it
            // repeatedly is harmless because the storyboard field is cleared after the first stop.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (rotateStoryboard != null)
                {
                    rotateStoryboard.Stop();
                    rotateStoryboard.Remove(WaitImg);
                    rotateStoryboard = null;
                }
                WaitImg.Visibility = Visibility.Collapsed;
            }));
        }

        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only when all three action buttons are collapsed does the width follow the message
            // border plus the button border's side margins.
            if (UpdateBtn.Visibility == Visibility.Collapsed
                && RemindBtn.Visibility == Visibility.Collapsed
                && SkipBtn.Visibility == Visibility.Collapsed)
            {
                Width = e.NewSize.Width + ButtonBorder.Margin.Left + ButtonBorder.Margin.Right;
            }
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Height != e.NewSize.Height)
            {
                // The height animates to the new content height over 200 ms instead of jumping.
                DoubleAnimation heightAnimation = new DoubleAnimation(e.NewSize.Height, TimeSpan.FromMilliseconds(200));
                BeginAnimation(HeightProperty, heightAnimation);
            }
        }

        private void UpdateBtn_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The width is the three buttons' actual widths plus a fixed 152.
            Width = UpdateBtn.ActualWidth + RemindBtn.ActualWidth + SkipBtn.ActualWidth + 152;
        }
    }
}
