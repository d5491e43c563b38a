/*
 * Shows a tips panel whose image spins while loading and, once loading stops, switches to a
 * failure image. AnimationImage acts only when the requested state differs from the current one,
 * so a repeated call with the same value does nothing.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using AndroidTransfer.Utilities;
using System;

namespace AndroidTransfer.View.CustomControl
{
    public partial class TipsControl : UserControl
    {
        /// <summary>
        /// Starts false, so a first call to AnimationImage(false) returns early and leaves the
        /// image unchanged.
        /// </summary>
        private bool isLoading;
        public TipsControl()
        {
            InitializeComponent();
        }

        private void StackPanel_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Keeps the control's height equal to the panel's new height on every resize.
            this.Height = e.NewSize.Height;
        }

        public void AnimationImage(bool isAnimation)
        {
            if (isLoading == isAnimation)
            {
                return;
            }
            isLoading = isAnimation;
            if (isAnimation)
            {
                // With no From value, the rotation runs from the current angle to 360 and restarts
                // every 2 seconds.
                DoubleAnimation transform = new DoubleAnimation();
                transform.To = 360;
                transform.Duration = TimeSpan.FromSeconds(2.0);
                transform.RepeatBehavior = RepeatBehavior.Forever;
                P_IMG_RT.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, transform);
            }
            else
            {
                P_IMG.Source = LanguageResManager.GetImageSourceValue("Preview_Failed");
                // Passing null removes the running animation, so the angle returns to its base
                // value.
                P_IMG_RT.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, null);
            }
        }
    }
}
