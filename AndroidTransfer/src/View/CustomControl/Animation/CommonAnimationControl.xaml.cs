/*
 * Shows an image and spins rotateWinmill endlessly once the control loads, then plays a completion
 * sequence on request. TransitionToComplete fades WinmillBorder out. Its Completed handler starts
 * popCompletedBox, which lifts completedBorder and fades it in, and that storyboard's Completed
 * handler plays a short settle. Each stage unhooks its handler and keeps its storyboard in a
 * field, so one TransitionToComplete call runs the chain once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.View.CustomControl.Animation
{
    public partial class CommonAnimationControl : UserControl
    {
        Storyboard rotateStoryboard = null;
        Storyboard opacityStoryboard = null;
        Storyboard popStoryboard = null;
        /// <summary>
        /// Image location to show instead of the resource image. Empty means the default is used.
        /// </summary>
        string completeImage = "";

        public CommonAnimationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// endAnimationImg is read only when the control loads, where it is passed to new Uri, so
        /// it must be an absolute URI or loading throws.
        /// </summary>
        public CommonAnimationControl(string endAnimationImg) {
            this.completeImage = endAnimationImg;
            InitializeComponent();      
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // When the value is null or empty, the image location comes from the AudioMusicImg
            // resource value instead.
            if (string.IsNullOrEmpty(completeImage)) {
                ItemImage.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("AudioMusicImg")));
            } else {
                ItemImage.Source = new BitmapImage(new Uri(completeImage));
            }
            StartRotateWinmill();
        }

        private void StartRotateWinmill()
        {
            rotateStoryboard = new Storyboard();
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            // With no From set, each repeat starts again from the angle's base value, giving one
            // full turn every 2 seconds.
            doubleAnimation.To = 360.0;
            doubleAnimation.Duration = TimeSpan.FromSeconds(2);
            rotateWinmill.RenderTransformOrigin = new Point(.5, .5);
            Storyboard.SetTarget(doubleAnimation, rotateWinmill);
            // This path needs rotateWinmill's RenderTransform to have an Angle property, as a
            // RotateTransform does, or the storyboard cannot resolve it when it begins.
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("RenderTransform.Angle"));
            rotateStoryboard.RepeatBehavior = RepeatBehavior.Forever;

            rotateStoryboard.Children.Add(doubleAnimation);
            rotateWinmill.BeginStoryboard(rotateStoryboard);
        }

        private void StopRotateWinmill()
        {
            // Stop alone leaves the clock attached, so Remove detaches it from rotateWinmill. The
            // field is then cleared, so StartRotateWinmill must run before this.
            rotateStoryboard.Stop();
            rotateStoryboard.Remove(rotateWinmill);
            rotateStoryboard = null;
        }
        
        /// <summary>
        /// Fades WinmillBorder to opacity 0 over 0.2 seconds. The rest of the sequence runs from
        /// this storyboard's Completed event.
        /// </summary>
        public void TransitionToComplete()
        {
            opacityStoryboard = new Storyboard();
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.To = 0;
            doubleAnimation.Duration = TimeSpan.FromSeconds(.2);
            Storyboard.SetTarget(doubleAnimation, WinmillBorder);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UserControl.OpacityProperty));

            opacityStoryboard.Children.Add(doubleAnimation);
            opacityStoryboard.Completed += new EventHandler(opacityStoryboard_Completed);
            WinmillBorder.BeginStoryboard(opacityStoryboard);
        }

        void opacityStoryboard_Completed(object sender, EventArgs e)
        {
            // Unhooks the handler before continuing, so this storyboard starts the pop stage only
            // once.
            opacityStoryboard.Completed -= opacityStoryboard_Completed;
            popCompletedBox();
        }

        private void popCompletedBox()
        {
            popStoryboard = new Storyboard();

            ThicknessAnimationUsingKeyFrames marginFrame = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame easingFrame = new EasingThicknessKeyFrame();
            easingFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(.5));
            // The bottom margin goes to 120 over 0.5 seconds with a cubic ease-out, lifting the
            // box, while the opacity track brings it to 1 over the same time.
            easingFrame.Value = new Thickness(0, 0, 0, 80+40);
            PowerEase powerEase = new PowerEase() { EasingMode = EasingMode.EaseOut };
            powerEase.Power = 3.0;
            easingFrame.EasingFunction = powerEase;
            marginFrame.KeyFrames.Add(easingFrame);
            Storyboard.SetTarget(marginFrame, completedBorder);
            Storyboard.SetTargetProperty(marginFrame, new PropertyPath(FrameworkElement.MarginProperty));
            popStoryboard.Children.Add(marginFrame);


            DoubleAnimationUsingKeyFrames opacityFrames = new DoubleAnimationUsingKeyFrames();
            EasingDoubleKeyFrame opacityFrame = new EasingDoubleKeyFrame();
            opacityFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(.5));
            opacityFrame.Value = 1.0;
            PowerEase powerEase2 = new PowerEase() { EasingMode = EasingMode.EaseOut };
            powerEase2.Power = 3.0;
            opacityFrame.EasingFunction = powerEase2;
            opacityFrames.KeyFrames.Add(opacityFrame);
            Storyboard.SetTarget(opacityFrames, completedBorder);
            Storyboard.SetTargetProperty(opacityFrames, new PropertyPath(UserControl.OpacityProperty));
            popStoryboard.Children.Add(opacityFrames);
            popStoryboard.Completed += new EventHandler(OnPopBoxStoryboard_Completed);

            // SnapshotAndReplace starts from the current margin and opacity values. Passing true
            // makes the storyboard controllable.
            completedBorder.BeginStoryboard(popStoryboard, HandoffBehavior.SnapshotAndReplace, true);

        }

        private void OnPopBoxStoryboard_Completed(object sender, EventArgs e)
        {
            popStoryboard.Completed -= new EventHandler(OnPopBoxStoryboard_Completed);
            // The field now holds the settle storyboard in place of the pop one.
            popStoryboard = new Storyboard();
            ThicknessAnimationUsingKeyFrames marginFrame = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame easingFrame = new EasingThicknessKeyFrame();
            easingFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(.1));
            // From the 120 reached by the pop, the margin drops to 78 in 0.1 seconds, so the box
            // overshoots and then settles.
            easingFrame.Value = new Thickness(0, 0, 0, 78);
            SineEase sineEase = new SineEase() { EasingMode = EasingMode.EaseOut };
            easingFrame.EasingFunction = sineEase;
            marginFrame.KeyFrames.Add(easingFrame);
            Storyboard.SetTarget(marginFrame, completedBorder);
            Storyboard.SetTargetProperty(marginFrame, new PropertyPath(FrameworkElement.MarginProperty));
            popStoryboard.Children.Add(marginFrame);
            completedBorder.BeginStoryboard(popStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }
    }
}
