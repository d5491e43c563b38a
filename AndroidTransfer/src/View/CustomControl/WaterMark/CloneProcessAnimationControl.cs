using System;
using System.Windows.Media;
using System.Windows.Media.Animation;
using AndroidTransfer.View.CustomControl.Animation;
using SyncLibrary.IPodDevice.FileSystems;

namespace AndroidTransfer.View.CustomControl.WaterMark
{
    /// <summary>
    /// The animation of a copy between two phones: the common spinner, turning at full speed while
    /// data is read from the source and at half speed while it is written to the target.
    /// </summary>
    public class CloneProcessAnimationControl : CommonAnimationControl
    {
        public CloneProcessAnimationControl(DeviceTypeEnum sourceType, DeviceTypeEnum targetType, bool isToDevice)
        {
        }

        /// <summary>Reading from the source.</summary>
        public void TransitionToFontAnimation()
        {
            Spin(2);
        }

        /// <summary>Writing to the target.</summary>
        public void TransitionToRestoreAnimation()
        {
            Spin(4);
        }

        private void Spin(double seconds)
        {
            DoubleAnimation turn = new DoubleAnimation(360.0, TimeSpan.FromSeconds(seconds));
            turn.RepeatBehavior = RepeatBehavior.Forever;
            rotateWinmill.RenderTransform.BeginAnimation(RotateTransform.AngleProperty, turn);
        }
    }
}
