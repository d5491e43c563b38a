using System;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AndroidTransfer.View.CustomControl.Animation
{
    // The transfer and backup screens name these animations; each shows the common spinner and
    // its completion badge.

    public class MusicAnimationControl : CommonAnimationControl
    {
    }

    public class BackupAnimationControl : CommonAnimationControl
    {
    }

    public class CarAnimationControl : CommonAnimationControl
    {
        public CarAnimationControl(string endImgPath) : base(endImgPath)
        {
        }

        /// <summary>Near the end of a transfer the spinner turns at half speed.</summary>
        public void SetSpeedReduction()
        {
            DoubleAnimation slow = new DoubleAnimation(360.0, TimeSpan.FromSeconds(4));
            slow.RepeatBehavior = RepeatBehavior.Forever;
            rotateWinmill.RenderTransform.BeginAnimation(RotateTransform.AngleProperty, slow);
        }
    }

    public class BoatAnimationControl : CommonAnimationControl
    {
        public BoatAnimationControl(string endImgPath) : base(endImgPath)
        {
        }
    }
}
