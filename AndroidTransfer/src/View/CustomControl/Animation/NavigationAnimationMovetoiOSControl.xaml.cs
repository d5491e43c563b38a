/*
 * Slides four images into place once, when the control first loads, and then loops each one along
 * a fixed path. MoveRectImage starts each image from its current margin, with a duration scaled to
 * the distance it still has to travel. The shared index field tells MoveImage which Completed
 * handler to attach. Each handler then restarts its image from a fixed starting margin at full
 * duration with RepeatBehavior.Forever, so after its first pass each image repeats the same
 * full-length pass indefinitely.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AndroidTransfer.View.CustomControl.Animation
{
    /// <summary>
    /// NavigationAnimationMovetoiOSControl.xaml 的交互逻辑
    /// </summary>
    public partial class NavigationAnimationMovetoiOSControl : UserControl
    {
        /// <summary>
        /// Set on the first Loaded so that a later Loaded event, which WPF can raise again for the
        /// same control, does not start a second set of animations over the running ones.
        /// </summary>
        private bool isLoaded = false;

        /// <summary>
        /// Seconds for a full pass of each image. MoveRectImage scales them down for the first
        /// pass, and the Completed handlers use them unscaled.
        /// </summary>
        double leftRectTime1 = 3.4, leftRectTime2 = 3.4, rightRectTime1 = 3.2, rightRectTime2 = 3.2;

        /// <summary>
        /// Target margins; only Left feeds the duration ratio in MoveRectImage, while Top sets the
        /// end height.
        /// </summary>
        Thickness leftToThickness1 = new Thickness(80, 45, 0, 0), leftToThickness2 = new Thickness(80, 80, 0, 0),
            rightToThickness1 = new Thickness(100, 45, 0, 0), rightToThickness2 = new Thickness(108, 85, 0, 0);

        public NavigationAnimationMovetoiOSControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isLoaded)
            {
                isLoaded = true;
                MoveRectImage();
            }
        }

        /// <summary>
        /// Selects which Completed handler MoveImage attaches. MoveRectImage sets it to 1 through 4
        /// before each call and leaves it at 5, so the later calls made from the Completed handlers
        /// attach none.
        /// </summary>
        int index = 1;

        private void MoveRectImage()
        {
            index = 1;
            double toLeft = leftToThickness1.Left;
            // Fraction of the full pass still to travel, measured by left margin: a current left
            // of 20 against a target of 80 gives 0.75, so the first pass takes 3.4 * 0.75 = 2.55
            // s.
            double time = (toLeft - RectLeft1.Margin.Left) / toLeft;
            Thickness fromThickness = new Thickness(RectLeft1.Margin.Left, RectLeft1.Margin.Top, 0, 0);
            MoveImage(RectLeft1, fromThickness, leftToThickness1, leftRectTime1 * time, false);

            index++;
            toLeft = leftToThickness2.Left;
            time = (toLeft - RectLeft2.Margin.Left) / toLeft;
            fromThickness = new Thickness(RectLeft2.Margin.Left, RectLeft2.Margin.Top, 0, 0);
            MoveImage(RectLeft2, fromThickness, leftToThickness2, leftRectTime2 * time, false);

            index++;
            toLeft = rightToThickness1.Left;
            // The right images travel from a larger left margin down to the target, so the
            // difference is reversed: a current left of 206 against a target of 100 gives 1.06,
            // about 3.39 s at a 3.2 s full pass.
            time = (RectRight1.Margin.Left - toLeft) / toLeft;
            fromThickness = new Thickness(RectRight1.Margin.Left, RectRight1.Margin.Top, 0, 0);
            MoveImage(RectRight1, fromThickness, rightToThickness1, rightRectTime1 * time, false);

            index++;
            toLeft = rightToThickness2.Left;
            time = (RectRight2.Margin.Left - toLeft) / toLeft;
            fromThickness = new Thickness(RectRight2.Margin.Left, RectRight2.Margin.Top, 0, 0);
            MoveImage(RectRight2, fromThickness, rightToThickness2, rightRectTime2 * time, false);
            index++;
        }

        private void MoveImage(Image image, Thickness fromThickness, Thickness toThickness, double time, bool isForener)
        {
            // From is set explicitly so the animation starts at the given margin rather than
            // wherever the image currently sits, which is what lets the Completed handlers jump
            // back to a fixed start.
            ThicknessAnimation Animation1 = new ThicknessAnimation(toThickness, TimeSpan.FromSeconds(time));
            Animation1.From = fromThickness;
            if (isForener)
            {
                Animation1.RepeatBehavior = RepeatBehavior.Forever;
            }
            if (index == 1)
            {
                Animation1.Completed += Animation1_Completed;
            }
            else if (index == 2)
            {
                Animation1.Completed += Animation2_Completed;
            }
            else if (index == 3)
            {
                Animation1.Completed += Animation3_Completed;
            }
            else if (index == 4)
            {
                Animation1.Completed += Animation4_Completed;
            }
            // BeginAnimation replaces any margin animation already running on this image.
            image.BeginAnimation(Image.MarginProperty, Animation1);
        }

        /// <summary>
        /// Runs once the shortened first pass ends and restarts this image from its fixed start at
        /// full duration, repeating forever. Since index is 5 by then, no handler is attached
        /// again.
        /// </summary>
        private void Animation4_Completed(object sender, EventArgs e)
        {
            MoveImage(RectRight2, new Thickness(206, 35, 0, 0), rightToThickness2, rightRectTime2, true);
        }

        private void Animation3_Completed(object sender, EventArgs e)
        {
            MoveImage(RectRight1, new Thickness(206, 0, 0, 0), rightToThickness1, rightRectTime1, true);
        }

        private void Animation2_Completed(object sender, EventArgs e)
        {
            MoveImage(RectLeft2, new Thickness(-22, 30, 0, 0), leftToThickness2, leftRectTime2, true);
        }

        private void Animation1_Completed(object sender, EventArgs e)
        {
            MoveImage(RectLeft1, new Thickness(-22, 10, 0, 0), leftToThickness1, leftRectTime1, true);
        }
    }
}
