/*
 * Shows a wait dialog with an optional tip text and an ellipse that spins without end from the
 * moment the window loads. Window_Loaded starts the animation first and only then raises
 * LoadSucessEvent, so a subscriber starts its work with the spinner already running. StopAnimation
 * halts the animation and drops the storyboard.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace AndroidTransfer.View.WindowView.Dialog
{
    /// <summary>
    /// DeletingWaitWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeletingWaitWindow : CloudModernUI.Windows.Controls.ModernWindow
    {

        public delegate void LoadSuccessHandler();


        private Storyboard rotateStoryboard;

        public event LoadSuccessHandler LoadSucessEvent;

        public DeletingWaitWindow()
        {
            InitializeComponent();
        }
        public DeletingWaitWindow(string contentTips)
        {
            InitializeComponent();
            deleteTip.Text = contentTips;
        }
        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.StartWaitAnimation();
            LoadSucessEvent?.Invoke();
        }

        private void StartWaitAnimation()
        {
            rotateStoryboard = new Storyboard();
            // From is not set, so each one-second pass animates from the angle's base value up to
            // 360 degrees and then restarts under the Forever repeat set below.
            DoubleAnimation rotateAnimation = new DoubleAnimation { To = 360, Duration = TimeSpan.FromSeconds(1) };

            rotateEllipse.RenderTransformOrigin = new Point(0.5, 0.5);
            Storyboard.SetTarget(rotateAnimation, rotateEllipse);
            // The path requires rotateEllipse.RenderTransform to be a RotateTransform, because
            // only that transform has an Angle property for the animation to resolve.
            Storyboard.SetTargetProperty(rotateAnimation, new PropertyPath("RenderTransform.Angle"));

            rotateStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            rotateStoryboard.Children.Add(rotateAnimation);

            // Passing true makes the storyboard controllable, so StopAnimation can stop it on the
            // same element; SnapshotAndReplace replaces any run already started on that element.
            rotateEllipse.BeginStoryboard(rotateStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }
        //关闭旋转线动画
        public void StopAnimation()
        {
            // The null check makes a repeat call, or a call made before the window has loaded, do
            // nothing.
            if (rotateStoryboard != null)
            {
                rotateStoryboard.Stop(rotateEllipse);
                rotateStoryboard = null;
            }
        }
    }

}
