/*
 * Draws a spinning loading arc driven by the IsAnimation dependency property. Starting it rotates
 * the whole arc panel forever and begins a chain of arc animations in which each Completed handler
 * starts the next step. The end angle grows to 330, the start angle then catches up to 300, and
 * the arc is then reset to span 0 to 30 with its own rotation moved back 60 degrees, so it stays
 * where it was on screen. Stopping sets isStop, which breaks the chain, and resets every angle to
 * 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AndroidTransfer.View.CustomControl
{
    /// <summary>
    /// CircleLoadingControl.xaml 的交互逻辑
    /// </summary>
    public partial class CircleLoadingControl : UserControl
    {
        /// <summary>
        /// Default false; the callback runs only on a change, so a true value starts the animation
        /// and a false value stops it.
        /// </summary>
        public static readonly DependencyProperty IsAnimationProperty = DependencyProperty.Register("IsAnimation", typeof(bool), typeof(CircleLoadingControl), new PropertyMetadata(false, OnAnimationChanged));

        public bool IsAnimation
        {
            get { return (bool)GetValue(IsAnimationProperty); }
            set { SetValue(IsAnimationProperty, value); }
        }

        private static void OnAnimationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CircleLoadingControl control)
            {
                control.AnimationControl((bool)e.NewValue);
            }
        }

        /// <summary>
        /// Registered under the name "BrushForeground". The default is Transparent, and the arc
        /// fill is only set when the value changes.
        /// </summary>
        public static readonly DependencyProperty ForgroundProperty = DependencyProperty.Register("BrushForeground", typeof(Brush), typeof(CircleLoadingControl), new PropertyMetadata(Brushes.Transparent, OnForgroundChanged));
        public Brush BrushForeground
        {
            get { return (Brush)GetValue(ForgroundProperty); }
            set { SetValue(ForgroundProperty, value); }
        }

        private static void OnForgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CircleLoadingControl control)
            {
                control.P_Arc.Fill = (Brush)e.NewValue;
            }
        }

        /// <summary>
        /// Seconds per degree: the end-angle sweep to 330 takes 330 * 0.003 = 0.99 s, and the
        /// start-angle sweep to 300 takes 0.9 s.
        /// </summary>
        double art = 0.003;
        double endPointTo = 330;
        double startPointTo = 300;
        /// <summary>
        /// Selects which half of the cycle the next Completed handler runs; it is flipped after
        /// each step.
        /// </summary>
        bool isEndPotintTurn = false;
        /// <summary>
        /// Rotation of P_Arc_TT, lowered by 60 each cycle: 0, -60, …, -300, then -360, which is
        /// folded back to 0.
        /// </summary>
        double currentAngle = 0;
        bool isStop = false;
        public CircleLoadingControl()
        {
            InitializeComponent();
        }

        private void AnimationControl(bool isStart)
        {
            isStop = !isStart;

            DoubleAnimationUsingKeyFrames doubleAnimation = new DoubleAnimationUsingKeyFrames();
            LinearDoubleKeyFrame keyFrame = new LinearDoubleKeyFrame();
            // One panel turn takes 360 * 0.003 * 1.2 = 1.296 s. When stopping, a zero-time
            // keyframe to 0 snaps the panel upright.
            keyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(isStart ? 360 * art * 1.2 : 0));
            keyFrame.Value = isStart ? 360 : 0;
            doubleAnimation.KeyFrames.Add(keyFrame);
            if (isStart)
            {
                doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;
            }
            P_ArcPanel_TT.BeginAnimation(RotateTransform.AngleProperty, doubleAnimation);

            // When stopping, only the values are reset here; a running endpoint animation still
            // completes, but its handler does nothing because isStop is set.
            if (isStart)
            {
                AnimationEndPoint(Microsoft.Expression.Shapes.Arc.EndAngleProperty, endPointTo, endPointTo * art);
            }
            else
            {
                currentAngle = 0;

                isEndPotintTurn = false;
                P_Arc_TT.Angle = 0;
                SetValue(P_Arc, Microsoft.Expression.Shapes.Arc.StartAngleProperty, 0);
                SetValue(P_Arc, Microsoft.Expression.Shapes.Arc.EndAngleProperty, 0);
            }

        }

        private void AnimationEndPoint(DependencyProperty property, double to, double time)
        {
            DoubleAnimationUsingKeyFrames doubleAnimationEndPoint = new DoubleAnimationUsingKeyFrames();
            LinearDoubleKeyFrame keyFramePoint = new LinearDoubleKeyFrame();
            keyFramePoint.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(time));
            keyFramePoint.Value = to;
            doubleAnimationEndPoint.KeyFrames.Add(keyFramePoint);
            // The handler checks isStop on completion, so a stop request takes effect at the end
            // of the current step.
            doubleAnimationEndPoint.Completed += (a, b) =>
            {
                if (!isStop)
                {
                    if (isEndPotintTurn) //应该开始回零
                    {
                        // Example: with currentAngle 0, it becomes -60. The arc that spanned
                        // 300..330 is redrawn as 0..30 rotated by -60, which covers the same
                        // absolute range.
                        currentAngle = currentAngle - (360 - startPointTo);
                        if (currentAngle == -360)
                        {
                            currentAngle = 0;
                        }
                        P_Arc_TT.Angle = currentAngle;

                        SetValue(P_Arc, Microsoft.Expression.Shapes.Arc.StartAngleProperty, 0);
                        SetValue(P_Arc, Microsoft.Expression.Shapes.Arc.EndAngleProperty, endPointTo - startPointTo);
                        AnimationEndPoint(Microsoft.Expression.Shapes.Arc.EndAngleProperty, endPointTo, endPointTo * art);
                    }
                    else //开始圆弧半径运动
                    {
                        AnimationEndPoint(Microsoft.Expression.Shapes.Arc.StartAngleProperty, startPointTo, startPointTo * art);
                    }
                    isEndPotintTurn = !isEndPotintTurn;
                }
            };
            // HoldEnd keeps the reached angle after each step, so the next step starts from it.
            doubleAnimationEndPoint.FillBehavior = FillBehavior.HoldEnd;
            P_Arc.BeginAnimation(property, doubleAnimationEndPoint, HandoffBehavior.SnapshotAndReplace);
        }
        /// <summary>
        /// Properties held by an animation ignore local values, so the value is applied as a
        /// zero-duration animation composed onto the property.
        /// </summary>
        private void SetValue(UIElement element, DependencyProperty property, double value)
        {
            DoubleAnimation temp = new DoubleAnimation();
            temp.Duration = TimeSpan.FromSeconds(0);
            temp.To = value;
            element.BeginAnimation(property, temp, HandoffBehavior.Compose);
        }
    }
}
