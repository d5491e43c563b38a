/*
 * Rotates three images through three margins every two seconds. Each step moves the image at left
 * margin 76 to margin 144, where it is dimmed to 0.3 and scaled to 0.8. The image at margin 10 is
 * brought up to full size and opacity at margin 76. The image at margin 144 is sent round to
 * margin 10, where it is hidden, snapped into place and regrown from nothing. RightSkinImage is
 * given that image's Source and plays its fade-out. A DispatcherTimer created on each Loaded
 * drives the steps through the index field and is stopped on Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AndroidTransfer.View.CustomControl.Animation
{
    /// <summary>
    /// NavigationAnimationSkinControl.xaml 的交互逻辑
    /// </summary>
    public partial class NavigationAnimationSkinControl : UserControl
    {
        /// <summary>
        /// Final scale of RightSkinImage's shrink in MoveToRight; nothing here assigns it, so it
        /// stays 0.
        /// </summary>
        private double MiddleMinScale;

        /// <summary>
        /// Seconds per move and seconds of pause. The timer interval is their sum, so with 1 and 1
        /// a step starts every 2 s, after the previous 1 s animations have finished.
        /// </summary>
        private double animationTime = 1, stopTime = 1;

        /// <summary>
        /// Margins of the three positions; only Left differs between them.
        /// </summary>
        Thickness leftThickness = new Thickness(144, 0, 0, 0), middleThickness = new Thickness(76, 0, 0, 0), rightThickness = new Thickness(10, 0, 0, 0);

        /// <summary>
        /// Opacity and scale for an image at margin 144 and for a regrown image. The max values
        /// below are used for margin 76.
        /// </summary>
        private double toMinOpacity = 0.3;

        double toMaxOpacity = 1;

        double toMinScale = 0.8;

        double toMaxScale = 1;

        /// <summary>
        /// Step counter for Timer_Tick. It runs 1, 2, 3 and is reset to 0 in case 3.
        /// </summary>
        private int index;

        /// <summary>
        /// The first Loaded sets up the starting arrangement, and later Loaded events advance one
        /// step immediately instead.
        /// </summary>
        private bool isFirstLoaded = false;

        /// <summary>
        /// Recreated on every Loaded and released on Unloaded.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;

        public NavigationAnimationSkinControl()
        {
            InitializeComponent();
        }

        #region 皮肤动画控制

        /// <summary>
        /// Moves the image to margin 144 while fading it to 0.3 and shrinking it to 0.8, all over
        /// animationTime. The RenderTransform.ScaleX/ScaleY paths only resolve if the image's
        /// RenderTransform exposes those properties, as a ScaleTransform does.
        /// </summary>
        private void MoveToLeft(Image image)
        {
            Storyboard storyboard = new Storyboard();
            ThicknessAnimation lAnimation = new ThicknessAnimation(leftThickness, TimeSpan.FromSeconds(animationTime));

            Storyboard.SetTarget(lAnimation, image);
            Storyboard.SetTargetProperty(lAnimation, new PropertyPath(Image.MarginProperty));

            storyboard.Children.Add(lAnimation);

            DoubleAnimation Angle = new DoubleAnimation(toMinOpacity, TimeSpan.FromSeconds(animationTime));
            Storyboard.SetTarget(Angle, image);
            Storyboard.SetTargetProperty(Angle, new PropertyPath(Image.OpacityProperty));
            storyboard.Children.Add(Angle);

            Angle = new DoubleAnimation(toMinScale, TimeSpan.FromSeconds(animationTime));
            Storyboard.SetTarget(Angle, image);
            Storyboard.SetTargetProperty(Angle, new PropertyPath("RenderTransform.ScaleX"));
            storyboard.Children.Add(Angle);
            Angle = new DoubleAnimation(toMinScale, TimeSpan.FromSeconds(animationTime));
            Storyboard.SetTarget(Angle, image);
            Storyboard.SetTargetProperty(Angle, new PropertyPath("RenderTransform.ScaleY"));
            storyboard.Children.Add(Angle);
            storyboard.Begin();
        }

        /// <summary>
        /// Works like MoveToLeft, but moves the image to margin 76 at full opacity and scale 1.
        /// </summary>
        private void MoveToMiddle(Image image)
        {
            Storyboard storyboard = new Storyboard();
            ThicknessAnimation lAnimation = new ThicknessAnimation(middleThickness, TimeSpan.FromSeconds(animationTime));

            Storyboard.SetTarget(lAnimation, image);
            Storyboard.SetTargetProperty(lAnimation, new PropertyPath(Image.MarginProperty));

            storyboard.Children.Add(lAnimation);

            DoubleAnimation Angle = new DoubleAnimation(toMaxOpacity, TimeSpan.FromSeconds(animationTime));
            Storyboard.SetTarget(Angle, image);
            Storyboard.SetTargetProperty(Angle, new PropertyPath(Image.OpacityProperty));
            storyboard.Children.Add(Angle);

            Angle = new DoubleAnimation(toMaxScale, TimeSpan.FromSeconds(animationTime));
            Storyboard.SetTarget(Angle, image);
            Storyboard.SetTargetProperty(Angle, new PropertyPath("RenderTransform.ScaleX"));
            storyboard.Children.Add(Angle);
            Angle = new DoubleAnimation(toMaxScale, TimeSpan.FromSeconds(animationTime));
            Storyboard.SetTarget(Angle, image);
            Storyboard.SetTargetProperty(Angle, new PropertyPath("RenderTransform.ScaleY"));
            storyboard.Children.Add(Angle);
            storyboard.Begin();
        }

        /// <summary>
        /// Hides the image and snaps it to margin 10 in 50 ms; TcAnimaiton_Completed then reveals
        /// and regrows it. Meanwhile RightSkinImage, already given this image's Source by the
        /// caller, fades from 0.3 to 0 and shrinks from 0.8 to MiddleMinScale.
        /// </summary>
        private void MoveToRight(Image image)
        {
            Storyboard storyboard = new Storyboard();
            // Remembered for TcAnimaiton_Completed. Only one image is in flight at a time, since
            // each step calls MoveToRight once and the 50 ms move ends long before the next tick.
            toLeftImage = image;
            toLeftImage.Visibility = System.Windows.Visibility.Hidden;
            ThicknessAnimation lAnimation = new ThicknessAnimation(rightThickness, TimeSpan.FromMilliseconds(50));
            lAnimation.Completed += TcAnimaiton_Completed;

            // Started directly rather than in the storyboard so that its own Completed event fires
            // after the short move.
            image.BeginAnimation(Image.MarginProperty, lAnimation);

            DoubleAnimation Angle = new DoubleAnimation(0, TimeSpan.FromSeconds(animationTime));
            Angle.From = toMinOpacity;
            Storyboard.SetTarget(Angle, this.RightSkinImage);
            Storyboard.SetTargetProperty(Angle, new PropertyPath(Image.OpacityProperty));
            storyboard.Children.Add(Angle);

            Angle = new DoubleAnimation(MiddleMinScale, TimeSpan.FromSeconds(animationTime));
            Angle.From = toMinScale;
            Storyboard.SetTarget(Angle, this.RightSkinImage);
            Storyboard.SetTargetProperty(Angle, new PropertyPath("RenderTransform.ScaleX"));
            storyboard.Children.Add(Angle);
            Angle = new DoubleAnimation(MiddleMinScale, TimeSpan.FromSeconds(animationTime));
            Angle.From = toMinScale;
            Storyboard.SetTarget(Angle, this.RightSkinImage);
            Storyboard.SetTargetProperty(Angle, new PropertyPath("RenderTransform.ScaleY"));
            storyboard.Children.Add(Angle);
            storyboard.Begin();
        }

        Image toLeftImage;

        /// <summary>
        /// Reveals the image moved by MoveToRight and grows it from opacity 0 and scale 0 to 0.3
        /// and 0.8, the same state MoveToLeft leaves its image in.
        /// </summary>
        private void TcAnimaiton_Completed(object sender, EventArgs e)
        {
            Storyboard storyboard = new Storyboard();
            toLeftImage.Visibility = System.Windows.Visibility.Visible;
            DoubleAnimation Angle = new DoubleAnimation(toMinOpacity, TimeSpan.FromSeconds(animationTime));
            Angle.From = 0;
            Storyboard.SetTarget(Angle, toLeftImage);
            Storyboard.SetTargetProperty(Angle, new PropertyPath(Image.OpacityProperty));
            storyboard.Children.Add(Angle);

            Angle = new DoubleAnimation(toMinScale, TimeSpan.FromSeconds(animationTime));
            Angle.From = 0;
            Storyboard.SetTarget(Angle, toLeftImage);
            Storyboard.SetTargetProperty(Angle, new PropertyPath("RenderTransform.ScaleX"));
            storyboard.Children.Add(Angle);
            Angle = new DoubleAnimation(toMinScale, TimeSpan.FromSeconds(animationTime));
            Angle.From = 0;
            Storyboard.SetTarget(Angle, toLeftImage);
            Storyboard.SetTargetProperty(Angle, new PropertyPath("RenderTransform.ScaleY"));
            storyboard.Children.Add(Angle);
            storyboard.Begin();
        }

        #endregion

        /// <summary>
        /// The first arrangement matches Timer_Tick case 3 while index is still 0, so the first
        /// tick runs case 1 and continues the rotation.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isFirstLoaded)
            {
                // The Source is copied before MoveToRight so that the fading RightSkinImage shows
                // the image that is leaving.
                RightSkinImage.Source = SkinImage3.Source;
                MoveToLeft(SkinImage2);
                MoveToRight(SkinImage3);
                MoveToMiddle(SkinImage1);
                isFirstLoaded = true;
            }
            else
            {
                // On a reload, steps once straight away so the carousel resumes without waiting a
                // full interval. The handler ignores its arguments, so nulls are passed.
                Timer_Tick(null, null);
            }
            // A new timer is created on each Loaded; Unloaded stops and drops it.
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(animationTime + stopTime);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // In each case the image at 76 goes to 144, the image at 10 goes to 76, and the image
            // at 144 goes round to 10. For example, after case 1 SkinImage1 sits at 144,
            // SkinImage3 at 76 and SkinImage2 at 10. Case 2 then puts SkinImage3 at 144,
            // SkinImage2 at 76 and SkinImage1 at 10.
            index++;
            switch (index)
            {
                case 1:
                    RightSkinImage.Source = SkinImage2.Source;
                    MoveToLeft(SkinImage1);
                    MoveToRight(SkinImage2);
                    MoveToMiddle(SkinImage3);
                    break;
                case 2:

                    RightSkinImage.Source = SkinImage1.Source;
                    MoveToLeft(SkinImage3);
                    MoveToRight(SkinImage1);
                    MoveToMiddle(SkinImage2);

                    break;
                case 3:

                    RightSkinImage.Source = SkinImage3.Source;
                    MoveToLeft(SkinImage2);
                    MoveToRight(SkinImage3);
                    MoveToMiddle(SkinImage1);
                    // Reset so that the next increment wraps back to case 1.
                    index = 0;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Detaches and stops the timer. Nulling the field makes a repeated Unloaded do nothing.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                timer.Tick -= Timer_Tick;
                timer.Stop();
                timer = null;
            }
        }
    }
}
