/*
 * Builds WPF transition animations that swap two elements or show and hide one. Most public
 * methods first make the elements Visible and give them a ScaleTransform or TranslateTransform.
 * They then build a new Storyboard of keyframe animations, timed from a local gap value in
 * milliseconds, and start it. In the two-element transitions, c1 is the element that fades in and
 * c2 is the one that fades out, and c1 is usually forced to opacity 0 at time zero so it stays
 * hidden until its delayed animations begin. Completed handlers run the caller's callback, then
 * hide the outgoing element, and several of them release transform animations and reset them to
 * identity. Every spline keyframe takes its curve from CreateSpline, and GetInstance hands out one
 * shared instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AndroidTransfer.Utilities.SwitchControlAnimation
{
    /// <summary>
    /// Holds no per-instance state. Each call builds its own Storyboard or animation, so calls on
    /// different elements share no timelines. Because the arguments are WPF elements, callers must
    /// use the thread that owns them.
    /// </summary>
    public class SwitchAnimationManager
    {
        /// <summary>
        /// The shared instance that GetInstance creates on its first call and returns on every
        /// later call.
        /// </summary>
        static private SwitchAnimationManager manager;

        /// <summary>
        /// Guards the null check and the creation in GetInstance, so two threads that call it at
        /// once still get the same object.
        /// </summary>
        static private object lockObj = new object();

        /// <summary>
        /// The constructor is public, so separate instances can be created directly. Since the
        /// class holds no state, such an instance behaves the same as the shared one.
        /// </summary>
        public SwitchAnimationManager() { }

        /// <summary>
        /// Takes the lock on every call, even after the instance exists, then creates the instance
        /// only if the field is still null.
        /// </summary>
        static public SwitchAnimationManager GetInstance()
        {
            lock (lockObj)
            {
                if (manager == null)
                {
                    manager = new SwitchAnimationManager();
                }
                return manager;
            }
        }

        /// <summary>
        /// c1 is the element that enters and c2 the one that leaves; neither may be null. Timeline:
        /// from 0 to 500 ms, c2 grows from 1 to 1.1 and fades from 1 to 0 while c1 is transparent.
        /// From 500 to 1000 ms, c1 shrinks from 1.1 to 1 and fades from 0 to 1. Completed fires at
        /// about 1000 ms.
        /// </summary>
        public void AnimationEnlarge(FrameworkElement c1, FrameworkElement c2, Action animationComplete = null)
        {
            c1.Visibility = Visibility.Visible;
            c2.Visibility = Visibility.Visible;
            {
                // Fresh ScaleTransforms replace any existing transform, including a
                // TranslateTransform left by a sideslip call. The RenderTransform.ScaleX and
                // ScaleY paths below can only resolve on a ScaleTransform.
                c1.RenderTransform = new ScaleTransform();
                c2.RenderTransform = new ScaleTransform();
                // Centre the origin so both elements scale about their middle rather than their
                // top-left corner.
                c1.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                c2.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

                // Length of one phase in milliseconds. c2's phase runs from 0 to gap, and c1's
                // phase starts at gap and ends at twice gap.
                double gap = 500;
                Storyboard sb = new Storyboard();

                // This zero-duration animation sets c1's opacity to 0 on the first frame and holds
                // it there. Without it, c1 would show at full opacity during the first 500 ms
                // while c2 is still leaving.
                DoubleAnimation opacityAnime = new DoubleAnimation();
                opacityAnime.To = 0;
                opacityAnime.Duration = TimeSpan.FromMilliseconds(0);
                Storyboard.SetTarget(opacityAnime, c1);
                Storyboard.SetTargetProperty(opacityAnime, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(opacityAnime);

                DoubleAnimationUsingKeyFrames xDobleAnime = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_1 = new SplineDoubleKeyFrame();
                // Key times are measured from the animation's BeginTime. So this 1.1 applies at
                // 500 ms on the storyboard clock, not at 0.
                doubleKeyFrame_1.KeyTime = TimeSpan.FromMilliseconds(0);
                doubleKeyFrame_1.Value = 1.1;
                xDobleAnime.KeyFrames.Add(doubleKeyFrame_1);
                SplineDoubleKeyFrame doubleKeyFrame_2 = new SplineDoubleKeyFrame();
                doubleKeyFrame_2.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_2.Value = 1;
                // The spline shapes only the segment that ends at this keyframe, from 1.1 down to
                // 1.
                doubleKeyFrame_2.KeySpline = CreateSpline();
                xDobleAnime.KeyFrames.Add(doubleKeyFrame_2);
                // Delays c1's scale until c2's exit has finished. Before this point c1 keeps its
                // fresh transform's scale of 1 but is still transparent.
                xDobleAnime.BeginTime = TimeSpan.FromMilliseconds(gap);
                Storyboard.SetTarget(xDobleAnime, c1);
                Storyboard.SetTargetProperty(xDobleAnime, new PropertyPath("RenderTransform.ScaleX"));
                sb.Children.Add(xDobleAnime);

                DoubleAnimationUsingKeyFrames yDobleAnime = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame _doubleKeyFrame_1 = new SplineDoubleKeyFrame();
                _doubleKeyFrame_1.KeyTime = TimeSpan.FromMilliseconds(0);
                _doubleKeyFrame_1.Value = 1.1;
                yDobleAnime.KeyFrames.Add(_doubleKeyFrame_1);
                SplineDoubleKeyFrame _doubleKeyFrame_2 = new SplineDoubleKeyFrame();
                _doubleKeyFrame_2.KeyTime = TimeSpan.FromMilliseconds(gap);
                _doubleKeyFrame_2.Value = 1;
                _doubleKeyFrame_2.KeySpline = CreateSpline();
                yDobleAnime.KeyFrames.Add(_doubleKeyFrame_2);
                yDobleAnime.BeginTime = TimeSpan.FromMilliseconds(gap);
                Storyboard.SetTarget(yDobleAnime, c1);
                Storyboard.SetTargetProperty(yDobleAnime, new PropertyPath("RenderTransform.ScaleY"));
                sb.Children.Add(yDobleAnime);

                // Fades c1 from 0 to 1 between 500 and 1000 ms. Once active, its absolute keyframe
                // values take over from the zero-duration animation on the same property.
                DoubleAnimationUsingKeyFrames yDobleAnime_3 = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_3 = new SplineDoubleKeyFrame();
                doubleKeyFrame_3.KeyTime = TimeSpan.FromMilliseconds(0);
                doubleKeyFrame_3.Value = 0;
                yDobleAnime_3.KeyFrames.Add(doubleKeyFrame_3);
                SplineDoubleKeyFrame doubleKeyFrame_4 = new SplineDoubleKeyFrame();
                doubleKeyFrame_4.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_4.Value = 1;
                doubleKeyFrame_4.KeySpline = CreateSpline();
                yDobleAnime_3.KeyFrames.Add(doubleKeyFrame_4);
                yDobleAnime_3.BeginTime = TimeSpan.FromMilliseconds(gap);
                Storyboard.SetTarget(yDobleAnime_3, c1);
                Storyboard.SetTargetProperty(yDobleAnime_3, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(yDobleAnime_3);

                // c2's animations have no BeginTime, so they run from 0 to 500 ms.
                DoubleAnimationUsingKeyFrames xDobleAnime_4 = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_5 = new SplineDoubleKeyFrame();
                doubleKeyFrame_5.KeyTime = TimeSpan.FromMilliseconds(0);
                doubleKeyFrame_5.Value = 1;
                xDobleAnime_4.KeyFrames.Add(doubleKeyFrame_5);
                SplineDoubleKeyFrame doubleKeyFrame_6 = new SplineDoubleKeyFrame();
                doubleKeyFrame_6.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_6.Value = 1.1;
                doubleKeyFrame_6.KeySpline = CreateSpline();
                xDobleAnime_4.KeyFrames.Add(doubleKeyFrame_6);
                Storyboard.SetTarget(xDobleAnime_4, c2);
                Storyboard.SetTargetProperty(xDobleAnime_4, new PropertyPath("RenderTransform.ScaleX"));
                sb.Children.Add(xDobleAnime_4);

                DoubleAnimationUsingKeyFrames yDobleAnime_5 = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_7 = new SplineDoubleKeyFrame();
                doubleKeyFrame_7.KeyTime = TimeSpan.FromMilliseconds(0);
                doubleKeyFrame_7.Value = 1;
                yDobleAnime_5.KeyFrames.Add(doubleKeyFrame_7);
                SplineDoubleKeyFrame doubleKeyFrame_8 = new SplineDoubleKeyFrame();
                doubleKeyFrame_8.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_8.Value = 1.1;
                doubleKeyFrame_8.KeySpline = CreateSpline();
                yDobleAnime_5.KeyFrames.Add(doubleKeyFrame_8);
                Storyboard.SetTarget(yDobleAnime_5, c2);
                Storyboard.SetTargetProperty(yDobleAnime_5, new PropertyPath("RenderTransform.ScaleY"));
                sb.Children.Add(yDobleAnime_5);

                // Fades c2 out over the same 500 ms in which it grows to 1.1.
                DoubleAnimationUsingKeyFrames yDobleAnime_6 = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_9 = new SplineDoubleKeyFrame();
                doubleKeyFrame_9.KeyTime = TimeSpan.FromMilliseconds(0);
                doubleKeyFrame_9.Value = 1;
                yDobleAnime_6.KeyFrames.Add(doubleKeyFrame_9);
                SplineDoubleKeyFrame doubleKeyFrame_10 = new SplineDoubleKeyFrame();
                doubleKeyFrame_10.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_10.Value = 0;
                doubleKeyFrame_10.KeySpline = CreateSpline();
                yDobleAnime_6.KeyFrames.Add(doubleKeyFrame_10);
                Storyboard.SetTarget(yDobleAnime_6, c2);
                Storyboard.SetTargetProperty(yDobleAnime_6, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(yDobleAnime_6);

                // Fires once, when the longest child ends, which is c1's animations at 1000 ms.
                // The callback runs before c2 is hidden, so it still sees c2 Visible.
                sb.Completed += delegate (object a, EventArgs b)
                {
                    animationComplete?.Invoke();

                    // hide
                    c2.Visibility = Visibility.Hidden;

                    // origin
                    if (c2.RenderTransform is ScaleTransform scale1)
                    {
                        // Passing null removes the storyboard's clocks from this property. The
                        // local value set next can only take effect once the held end value of 1.1
                        // is gone.
                        scale1.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                        scale1.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                        // c2 is returned to scale 1, so it shows again when made Visible. The
                        // other transition methods that use a transform replace a ScaleTransform
                        // on entry, but AnimationSwitchDetailPage does not.
                        scale1.ScaleX = 1;
                        scale1.ScaleY = 1;
                    }
                    // c1 already ends at scale 1. Releasing its animations lets later code set or
                    // animate its scale directly. Opacity is not released here and keeps the value
                    // the storyboard ends on.
                    if (c1.RenderTransform is ScaleTransform scale2)
                    {
                        scale2.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                        scale2.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                        scale2.ScaleX = 1;
                        scale2.ScaleY = 1;
                    }
                    // Clears the captured local variable. This has no effect on the storyboard's
                    // clocks.
                    sb = null;
                };
                // Begin resolves each child through the element given to SetTarget, so no
                // containing element is passed.
                sb.Begin();
            }
        }

        /// <summary>
        /// c1 slides in from 60 px to the right of its place, so it moves left. c2, which may be
        /// null, slides 60 px left and fades out. c2 runs from 0 to 500 ms, and c1 from 150 to 650
        /// ms. Completed fires at about 650 ms.
        /// </summary>
        public void AnimationSideslippingToLeft(FrameworkElement c1, FrameworkElement c2, Action animationComplete = null)
        {
            c1.Visibility = Visibility.Visible;
            // Every use of c2 in this method is guarded, so a null c2 animates c1 alone.
            if (c2 != null)
            {
                c2.Visibility = Visibility.Visible;
            }
            {
                // An existing TranslateTransform is reused. A transform of any other type, such as
                // a ScaleTransform from an enlarge or detail-page call, is replaced, because
                // RenderTransform.X only resolves on a TranslateTransform.
                if (c1.RenderTransform == null || !(c1.RenderTransform is TranslateTransform))
                {
                    c1.RenderTransform = new TranslateTransform();
                }
                if (c2 != null)
                {
                    if (c2.RenderTransform == null || !(c2.RenderTransform is TranslateTransform))
                    {
                        c2.RenderTransform = new TranslateTransform();
                    }
                }

                // Length of each element's slide in milliseconds. c1's start is offset by 0.3 of
                // this value.
                double gap = 500;
                Storyboard sb = new Storyboard();

                // Holds c1 transparent from the first frame until its fade begins at 150 ms.
                DoubleAnimation opacityAnime = new DoubleAnimation();
                opacityAnime.To = 0;
                opacityAnime.Duration = TimeSpan.FromMilliseconds(0);
                Storyboard.SetTarget(opacityAnime, c1);
                Storyboard.SetTargetProperty(opacityAnime, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(opacityAnime);

                DoubleAnimationUsingKeyFrames xDobleAnime = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_1 = new SplineDoubleKeyFrame();
                doubleKeyFrame_1.KeyTime = TimeSpan.FromMilliseconds(0);
                doubleKeyFrame_1.Value = 60;
                xDobleAnime.KeyFrames.Add(doubleKeyFrame_1);
                SplineDoubleKeyFrame doubleKeyFrame_2 = new SplineDoubleKeyFrame();
                doubleKeyFrame_2.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_2.Value = 0;
                doubleKeyFrame_2.KeySpline = CreateSpline();
                xDobleAnime.KeyFrames.Add(doubleKeyFrame_2);
                // 0.3 times 500 is 150 ms, so c1 starts moving while c2 is still less than a third
                // of the way through its exit.
                xDobleAnime.BeginTime = TimeSpan.FromMilliseconds(gap * 0.3);
                Storyboard.SetTarget(xDobleAnime, c1);
                Storyboard.SetTargetProperty(xDobleAnime, new PropertyPath("RenderTransform.X"));
                sb.Children.Add(xDobleAnime);

                // This animation has no keyframe at time zero. It starts from the opacity the
                // property has when it begins, which is the 0 held by the zero-duration animation.
                // c1 therefore fades from 0 to 1 between 150 and 650 ms.
                DoubleAnimationUsingKeyFrames yDobleAnime_4 = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_6 = new SplineDoubleKeyFrame();
                doubleKeyFrame_6.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_6.Value = 1;
                doubleKeyFrame_6.KeySpline = CreateSpline();
                yDobleAnime_4.KeyFrames.Add(doubleKeyFrame_6);
                yDobleAnime_4.BeginTime = TimeSpan.FromMilliseconds(gap * 0.3);
                Storyboard.SetTarget(yDobleAnime_4, c1);
                Storyboard.SetTargetProperty(yDobleAnime_4, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(yDobleAnime_4);

                // c2's exit animations are added only when c2 is given.
                if (c2 != null)
                {
                    DoubleAnimationUsingKeyFrames xDobleAnime1 = new DoubleAnimationUsingKeyFrames();
                    SplineDoubleKeyFrame doubleKeyFrame_3 = new SplineDoubleKeyFrame();
                    doubleKeyFrame_3.KeyTime = TimeSpan.FromMilliseconds(0);
                    doubleKeyFrame_3.Value = 0;
                    xDobleAnime1.KeyFrames.Add(doubleKeyFrame_3);
                    SplineDoubleKeyFrame doubleKeyFrame_4 = new SplineDoubleKeyFrame();
                    doubleKeyFrame_4.KeyTime = TimeSpan.FromMilliseconds(gap);
                    // Ends at -60, so c2 leaves in the same direction that c1 arrives from.
                    doubleKeyFrame_4.Value = -60;
                    doubleKeyFrame_4.KeySpline = CreateSpline();
                    xDobleAnime1.KeyFrames.Add(doubleKeyFrame_4);
                    Storyboard.SetTarget(xDobleAnime1, c2);
                    Storyboard.SetTargetProperty(xDobleAnime1, new PropertyPath("RenderTransform.X"));
                    sb.Children.Add(xDobleAnime1);

                    DoubleAnimationUsingKeyFrames yDobleAnime_2 = new DoubleAnimationUsingKeyFrames();
                    SplineDoubleKeyFrame doubleKeyFrame_5 = new SplineDoubleKeyFrame();
                    doubleKeyFrame_5.KeyTime = TimeSpan.FromMilliseconds(0);
                    doubleKeyFrame_5.Value = 1;
                    yDobleAnime_2.KeyFrames.Add(doubleKeyFrame_5);
                    SplineDoubleKeyFrame doubleKeyFrame_7 = new SplineDoubleKeyFrame();
                    doubleKeyFrame_7.KeyTime = TimeSpan.FromMilliseconds(gap);
                    doubleKeyFrame_7.Value = 0;
                    doubleKeyFrame_7.KeySpline = CreateSpline();
                    yDobleAnime_2.KeyFrames.Add(doubleKeyFrame_7);
                    Storyboard.SetTarget(yDobleAnime_2, c2);
                    Storyboard.SetTargetProperty(yDobleAnime_2, new PropertyPath(FrameworkElement.OpacityProperty));
                    sb.Children.Add(yDobleAnime_2);
                }

                // HoldEnd keeps the final values after completion until the handler releases X.
                // Opacity stays held at 1 for c1 and 0 for c2.
                sb.FillBehavior = FillBehavior.HoldEnd;
                // The callback runs before c2 is hidden and before either offset is reset.
                sb.Completed += delegate (object a, EventArgs b)
                {
                    animationComplete?.Invoke();

                    // hide
                    if (c2 != null)
                    {
                        c2.Visibility = Visibility.Hidden;
                    }

                    // origin
                    if (c2?.RenderTransform is TranslateTransform translate1)
                    {
                        translate1.BeginAnimation(TranslateTransform.XProperty, null);
                        // X goes back to 0, so a hidden c2 that is later made Visible sits at its
                        // layout position rather than 60 px to the left.
                        translate1.X = 0;
                    }
                    if (c1.RenderTransform is TranslateTransform translate2)
                    {
                        // c1 already ends at X 0. Releasing the animation lets later calls that
                        // reuse this TranslateTransform set X directly.
                        translate2.BeginAnimation(TranslateTransform.XProperty, null);
                        translate2.X = 0;
                    }
                    sb = null;
                };
                sb.Begin();
            }
        }

        /// <summary>
        /// Mirror of AnimationSideslippingToLeft with the same timing. c1 enters from 60 px to the
        /// left of its place, and c2 leaves 60 px to the right.
        /// </summary>
        public void AnimationSideslippingToRight(FrameworkElement c1, FrameworkElement c2, Action animationComplete = null)
        {
            c1.Visibility = Visibility.Visible;
            if (c2 != null)
            {
                c2.Visibility = Visibility.Visible;
            }
            {
                // Reuses a TranslateTransform and replaces any other transform, for the same
                // reason as the leftward slide.
                if (c1.RenderTransform == null || !(c1.RenderTransform is TranslateTransform))
                {
                    c1.RenderTransform = new TranslateTransform();
                }
                if (c2 != null)
                {
                    if (c2.RenderTransform == null || !(c2.RenderTransform is TranslateTransform))
                    {
                        c2.RenderTransform = new TranslateTransform();
                    }
                }

                double gap = 500;
                Storyboard sb = new Storyboard();

                // Keeps c1 transparent until its delayed fade starts at 150 ms.
                DoubleAnimation opacityAnime = new DoubleAnimation();
                opacityAnime.To = 0;
                opacityAnime.Duration = TimeSpan.FromMilliseconds(0);
                Storyboard.SetTarget(opacityAnime, c1);
                Storyboard.SetTargetProperty(opacityAnime, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(opacityAnime);

                DoubleAnimationUsingKeyFrames xDobleAnime = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_1 = new SplineDoubleKeyFrame();
                doubleKeyFrame_1.KeyTime = TimeSpan.FromMilliseconds(0);
                // Starts at -60, so c1 moves rightward into place.
                doubleKeyFrame_1.Value = -60;
                xDobleAnime.KeyFrames.Add(doubleKeyFrame_1);
                SplineDoubleKeyFrame doubleKeyFrame_2 = new SplineDoubleKeyFrame();
                doubleKeyFrame_2.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_2.Value = 0;
                doubleKeyFrame_2.KeySpline = CreateSpline();
                xDobleAnime.KeyFrames.Add(doubleKeyFrame_2);
                // 0.3 times 500 is 150 ms of delay, so c1 ends at 650 ms.
                xDobleAnime.BeginTime = TimeSpan.FromMilliseconds(gap * 0.3);
                Storyboard.SetTarget(xDobleAnime, c1);
                Storyboard.SetTargetProperty(xDobleAnime, new PropertyPath("RenderTransform.X"));
                sb.Children.Add(xDobleAnime);

                // With no key at time zero, this fades c1 from the held 0 to 1 between 150 and 650
                // ms.
                DoubleAnimationUsingKeyFrames yDobleAnime_4 = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_6 = new SplineDoubleKeyFrame();
                doubleKeyFrame_6.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_6.Value = 1;
                doubleKeyFrame_6.KeySpline = CreateSpline();
                yDobleAnime_4.KeyFrames.Add(doubleKeyFrame_6);
                yDobleAnime_4.BeginTime = TimeSpan.FromMilliseconds(gap * 0.3);
                Storyboard.SetTarget(yDobleAnime_4, c1);
                Storyboard.SetTargetProperty(yDobleAnime_4, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(yDobleAnime_4);

                if (c2 != null)
                {
                    DoubleAnimationUsingKeyFrames xDobleAnime1 = new DoubleAnimationUsingKeyFrames();
                    SplineDoubleKeyFrame doubleKeyFrame_3 = new SplineDoubleKeyFrame();
                    doubleKeyFrame_3.KeyTime = TimeSpan.FromMilliseconds(0);
                    doubleKeyFrame_3.Value = 0;
                    xDobleAnime1.KeyFrames.Add(doubleKeyFrame_3);
                    SplineDoubleKeyFrame doubleKeyFrame_4 = new SplineDoubleKeyFrame();
                    doubleKeyFrame_4.KeyTime = TimeSpan.FromMilliseconds(gap);
                    // Ends at +60, so c2 leaves in the direction c1 travels.
                    doubleKeyFrame_4.Value = 60;
                    doubleKeyFrame_4.KeySpline = CreateSpline();
                    xDobleAnime1.KeyFrames.Add(doubleKeyFrame_4);
                    Storyboard.SetTarget(xDobleAnime1, c2);
                    Storyboard.SetTargetProperty(xDobleAnime1, new PropertyPath("RenderTransform.X"));
                    sb.Children.Add(xDobleAnime1);

                    DoubleAnimationUsingKeyFrames yDobleAnime_2 = new DoubleAnimationUsingKeyFrames();
                    SplineDoubleKeyFrame doubleKeyFrame_5 = new SplineDoubleKeyFrame();
                    doubleKeyFrame_5.KeyTime = TimeSpan.FromMilliseconds(0);
                    doubleKeyFrame_5.Value = 1;
                    yDobleAnime_2.KeyFrames.Add(doubleKeyFrame_5);
                    SplineDoubleKeyFrame doubleKeyFrame_7 = new SplineDoubleKeyFrame();
                    doubleKeyFrame_7.KeyTime = TimeSpan.FromMilliseconds(gap);
                    doubleKeyFrame_7.Value = 0;
                    doubleKeyFrame_7.KeySpline = CreateSpline();
                    yDobleAnime_2.KeyFrames.Add(doubleKeyFrame_7);
                    Storyboard.SetTarget(yDobleAnime_2, c2);
                    Storyboard.SetTargetProperty(yDobleAnime_2, new PropertyPath(FrameworkElement.OpacityProperty));
                    sb.Children.Add(yDobleAnime_2);
                }

                // Holds the final values until the handler clears the X animations. Opacities stay
                // held.
                sb.FillBehavior = FillBehavior.HoldEnd;
                sb.Completed += delegate (object a, EventArgs b)
                {
                    animationComplete?.Invoke();

                    // hide
                    if (c2 != null)
                    {
                        c2.Visibility = Visibility.Hidden;
                    }

                    // origin
                    if (c2?.RenderTransform is TranslateTransform translate1)
                    {
                        translate1.BeginAnimation(TranslateTransform.XProperty, null);
                        translate1.X = 0;
                    }
                    if (c1.RenderTransform is TranslateTransform translate2)
                    {
                        translate2.BeginAnimation(TranslateTransform.XProperty, null);
                        translate2.X = 0;
                    }
                    sb = null;
                };
                sb.Begin();
            }
        }

        /// <summary>
        /// open detail page
        /// </summary>
        public void AnimationOpenDetailPage(FrameworkElement c1, FrameworkElement c2, Action animationComplete = null)
        {
            {
                // c2 fades out from 0 to 600 ms. c1 stays transparent until 300 ms, then fades in
                // by 780 ms and scales from 0.95 to 1 by 900 ms. Completed fires at about 900 ms.
                // Neither element may be null.
                c1.Visibility = Visibility.Visible;
                c2.Visibility = Visibility.Visible;
                // Replaces any existing transform with fresh ScaleTransforms centred on each
                // element, as the scale paths below require.
                c1.RenderTransform = new ScaleTransform();
                c2.RenderTransform = new ScaleTransform();
                c1.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                c2.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

                // The main window comes from ProgramCaches, and its P_AnimationingPanel is shown
                // for the length of the transition. When mainWindow is null, both showing and
                // hiding the panel are skipped.
                MainWindow mainWindow = ProgramCaches.getInstence().MainWindowObject;
                if (mainWindow != null)
                {
                    mainWindow.P_AnimationingPanel.Visibility = Visibility.Visible;
                }

                // Base length in milliseconds. c1's animations start at half of this value and the
                // slowest one ends at 1.5 times it.
                double gap = 600;
                Storyboard sb = new Storyboard();

                // Keeps c1 transparent until its animations begin at 300 ms.
                DoubleAnimation opacityAnime = new DoubleAnimation();
                opacityAnime.To = 0;
                opacityAnime.Duration = TimeSpan.FromMilliseconds(0);
                Storyboard.SetTarget(opacityAnime, c1);
                Storyboard.SetTargetProperty(opacityAnime, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(opacityAnime);

                DoubleAnimationUsingKeyFrames xDobleAnime = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_1 = new SplineDoubleKeyFrame();
                doubleKeyFrame_1.KeyTime = TimeSpan.FromMilliseconds(0);
                // Starting at 0.95 makes c1 grow slightly into its full size.
                doubleKeyFrame_1.Value = 0.95;
                xDobleAnime.KeyFrames.Add(doubleKeyFrame_1);
                SplineDoubleKeyFrame doubleKeyFrame_2 = new SplineDoubleKeyFrame();
                doubleKeyFrame_2.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_2.Value = 1;
                doubleKeyFrame_2.KeySpline = CreateSpline();
                xDobleAnime.KeyFrames.Add(doubleKeyFrame_2);
                // 0.5 times 600 gives 300 ms, so c1's entry starts when c2 is halfway faded.
                xDobleAnime.BeginTime = TimeSpan.FromMilliseconds(gap * 0.5);
                Storyboard.SetTarget(xDobleAnime, c1);
                Storyboard.SetTargetProperty(xDobleAnime, new PropertyPath("RenderTransform.ScaleX"));
                sb.Children.Add(xDobleAnime);

                DoubleAnimationUsingKeyFrames yDobleAnime = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame _doubleKeyFrame_1 = new SplineDoubleKeyFrame();
                _doubleKeyFrame_1.KeyTime = TimeSpan.FromMilliseconds(0);
                _doubleKeyFrame_1.Value = 0.95;
                yDobleAnime.KeyFrames.Add(_doubleKeyFrame_1);
                SplineDoubleKeyFrame _doubleKeyFrame_2 = new SplineDoubleKeyFrame();
                _doubleKeyFrame_2.KeyTime = TimeSpan.FromMilliseconds(gap);
                _doubleKeyFrame_2.Value = 1;
                _doubleKeyFrame_2.KeySpline = CreateSpline();
                yDobleAnime.KeyFrames.Add(_doubleKeyFrame_2);
                yDobleAnime.BeginTime = TimeSpan.FromMilliseconds(gap * 0.5);
                Storyboard.SetTarget(yDobleAnime, c1);
                Storyboard.SetTargetProperty(yDobleAnime, new PropertyPath("RenderTransform.ScaleY"));
                sb.Children.Add(yDobleAnime);

                DoubleAnimationUsingKeyFrames yDobleAnime_3 = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_3 = new SplineDoubleKeyFrame();
                doubleKeyFrame_3.KeyTime = TimeSpan.FromMilliseconds(0);
                doubleKeyFrame_3.Value = 0;
                yDobleAnime_3.KeyFrames.Add(doubleKeyFrame_3);
                SplineDoubleKeyFrame doubleKeyFrame_4 = new SplineDoubleKeyFrame();
                // 0.8 times 600 gives 480 ms after a 300 ms start, so c1 is fully opaque at 780
                // ms, before its scale settles at 900 ms.
                doubleKeyFrame_4.KeyTime = TimeSpan.FromMilliseconds(gap * 0.8);
                doubleKeyFrame_4.Value = 1;
                doubleKeyFrame_4.KeySpline = CreateSpline();
                yDobleAnime_3.KeyFrames.Add(doubleKeyFrame_4);
                yDobleAnime_3.BeginTime = TimeSpan.FromMilliseconds(gap * 0.5);
                Storyboard.SetTarget(yDobleAnime_3, c1);
                Storyboard.SetTargetProperty(yDobleAnime_3, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(yDobleAnime_3);

                // Fades c2 from 1 to 0 over 600 ms. Its scale transform is reset to identity but
                // never animated.
                DoubleAnimationUsingKeyFrames yDobleAnime_6 = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_9 = new SplineDoubleKeyFrame();
                doubleKeyFrame_9.KeyTime = TimeSpan.FromMilliseconds(0);
                doubleKeyFrame_9.Value = 1;
                yDobleAnime_6.KeyFrames.Add(doubleKeyFrame_9);
                SplineDoubleKeyFrame doubleKeyFrame_10 = new SplineDoubleKeyFrame();
                doubleKeyFrame_10.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_10.Value = 0;
                doubleKeyFrame_10.KeySpline = CreateSpline();
                yDobleAnime_6.KeyFrames.Add(doubleKeyFrame_10);
                Storyboard.SetTarget(yDobleAnime_6, c2);
                Storyboard.SetTargetProperty(yDobleAnime_6, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(yDobleAnime_6);

                // HoldEnd keeps c1's scale at 1 and the final opacities after completion. This
                // handler does not release the scale animations, unlike AnimationEnlarge.
                sb.FillBehavior = FillBehavior.HoldEnd;
                sb.Completed += delegate (object a, EventArgs b)
                {
                    // The panel is hidden before the callback runs, so the callback already sees
                    // it Hidden.
                    if (mainWindow != null)
                    {
                        mainWindow.P_AnimationingPanel.Visibility = Visibility.Hidden;
                    }
                    animationComplete?.Invoke();

                    // hide
                    c2.Visibility = Visibility.Hidden;
                    // This runs after the callback, so c1 ends Visible even if the callback
                    // changed it.
                    c1.Visibility = Visibility.Visible;
                    sb = null;
                };
                sb.Begin();
            }
        }

        /// <summary>
        /// close detail page animation
        /// </summary>
        public void AnimationCloseDetailPage(FrameworkElement c1, FrameworkElement c2, Action animationComplete = null)
        {
            {
                // Same timing as AnimationOpenDetailPage, but c1 shrinks from 1.1 to 1 instead of
                // growing from 0.95. The main window panel is not touched.
                c1.Visibility = Visibility.Visible;
                c2.Visibility = Visibility.Visible;
                // Fresh centred ScaleTransforms replace any existing transform on both elements.
                c1.RenderTransform = new ScaleTransform();
                c2.RenderTransform = new ScaleTransform();
                c1.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                c2.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

                double gap = 600;
                Storyboard sb = new Storyboard();

                // Holds c1 at opacity 0 until its entry starts at 300 ms.
                DoubleAnimation opacityAnime = new DoubleAnimation();
                opacityAnime.To = 0;
                opacityAnime.Duration = TimeSpan.FromMilliseconds(0);
                Storyboard.SetTarget(opacityAnime, c1);
                Storyboard.SetTargetProperty(opacityAnime, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(opacityAnime);

                DoubleAnimationUsingKeyFrames xDobleAnime = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_1 = new SplineDoubleKeyFrame();
                doubleKeyFrame_1.KeyTime = TimeSpan.FromMilliseconds(0);
                // Starting above 1 makes c1 settle down into its size, the reverse of the open
                // transition.
                doubleKeyFrame_1.Value = 1.1;
                xDobleAnime.KeyFrames.Add(doubleKeyFrame_1);
                SplineDoubleKeyFrame doubleKeyFrame_2 = new SplineDoubleKeyFrame();
                doubleKeyFrame_2.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_2.Value = 1;
                doubleKeyFrame_2.KeySpline = CreateSpline();
                xDobleAnime.KeyFrames.Add(doubleKeyFrame_2);
                xDobleAnime.BeginTime = TimeSpan.FromMilliseconds(gap * 0.5);
                Storyboard.SetTarget(xDobleAnime, c1);
                Storyboard.SetTargetProperty(xDobleAnime, new PropertyPath("RenderTransform.ScaleX"));
                sb.Children.Add(xDobleAnime);

                DoubleAnimationUsingKeyFrames yDobleAnime = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame _doubleKeyFrame_1 = new SplineDoubleKeyFrame();
                _doubleKeyFrame_1.KeyTime = TimeSpan.FromMilliseconds(0);
                _doubleKeyFrame_1.Value = 1.1;
                yDobleAnime.KeyFrames.Add(_doubleKeyFrame_1);
                SplineDoubleKeyFrame _doubleKeyFrame_2 = new SplineDoubleKeyFrame();
                _doubleKeyFrame_2.KeyTime = TimeSpan.FromMilliseconds(gap);
                _doubleKeyFrame_2.Value = 1;
                _doubleKeyFrame_2.KeySpline = CreateSpline();
                yDobleAnime.KeyFrames.Add(_doubleKeyFrame_2);
                yDobleAnime.BeginTime = TimeSpan.FromMilliseconds(gap * 0.5);
                Storyboard.SetTarget(yDobleAnime, c1);
                Storyboard.SetTargetProperty(yDobleAnime, new PropertyPath("RenderTransform.ScaleY"));
                sb.Children.Add(yDobleAnime);

                DoubleAnimationUsingKeyFrames yDobleAnime_3 = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_3 = new SplineDoubleKeyFrame();
                doubleKeyFrame_3.KeyTime = TimeSpan.FromMilliseconds(0);
                doubleKeyFrame_3.Value = 0;
                yDobleAnime_3.KeyFrames.Add(doubleKeyFrame_3);
                SplineDoubleKeyFrame doubleKeyFrame_4 = new SplineDoubleKeyFrame();
                // c1 reaches full opacity at 300 + 480 = 780 ms, ahead of the scale, which ends at
                // 900 ms.
                doubleKeyFrame_4.KeyTime = TimeSpan.FromMilliseconds(gap * 0.8);
                doubleKeyFrame_4.Value = 1;
                doubleKeyFrame_4.KeySpline = CreateSpline();
                yDobleAnime_3.KeyFrames.Add(doubleKeyFrame_4);
                yDobleAnime_3.BeginTime = TimeSpan.FromMilliseconds(gap * 0.5);
                Storyboard.SetTarget(yDobleAnime_3, c1);
                Storyboard.SetTargetProperty(yDobleAnime_3, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(yDobleAnime_3);

                // c2 fades from 1 to 0 over the full 600 ms.
                DoubleAnimationUsingKeyFrames yDobleAnime_6 = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_9 = new SplineDoubleKeyFrame();
                doubleKeyFrame_9.KeyTime = TimeSpan.FromMilliseconds(0);
                doubleKeyFrame_9.Value = 1;
                yDobleAnime_6.KeyFrames.Add(doubleKeyFrame_9);
                SplineDoubleKeyFrame doubleKeyFrame_10 = new SplineDoubleKeyFrame();
                doubleKeyFrame_10.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_10.Value = 0;
                doubleKeyFrame_10.KeySpline = CreateSpline();
                yDobleAnime_6.KeyFrames.Add(doubleKeyFrame_10);
                Storyboard.SetTarget(yDobleAnime_6, c2);
                Storyboard.SetTargetProperty(yDobleAnime_6, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(yDobleAnime_6);

                sb.FillBehavior = FillBehavior.HoldEnd;
                sb.Completed += delegate (object a, EventArgs b)
                {
                    // The callback runs first. c2 is then hidden and c1 reasserted Visible,
                    // whatever the callback did.
                    animationComplete?.Invoke();

                    // hide
                    c2.Visibility = Visibility.Hidden;
                    c1.Visibility = Visibility.Visible;
                    sb = null;
                };
                sb.Begin();
            }
        }

        /// <summary>
        /// Slides and fades a single element that must not be null. When opening, it runs 500 ms: X
        /// goes from 60 to 0 and opacity from 0 to 1. When closing, it runs 1000 ms: X goes from 0
        /// to 100, while opacity holds at 1 for 200 ms and then falls to 0 by 800 ms.
        /// </summary>
        public void AnimationHarassmentControl(FrameworkElement c1, bool isOpen, Action animationComplete = null)
        {
            c1.Visibility = Visibility.Visible;

            // The is test is false for a null transform as well, so both null and non-translate
            // transforms are replaced.
            if (!(c1.RenderTransform is TranslateTransform))
            {
                c1.RenderTransform = new TranslateTransform();
            }

            // Closing takes twice as long as opening. Every key time below is derived from this
            // value.
            double gap = isOpen ? 500 : 1000;
            Storyboard sb = new Storyboard();

            DoubleAnimation opacityAnime = new DoubleAnimation();
            // Sets opacity to 1 at time zero in either mode. When closing, this is what keeps c1
            // fully visible during the 200 ms before its fade begins.
            opacityAnime.To = isOpen ? 1 : 1;
            opacityAnime.Duration = TimeSpan.FromMilliseconds(0);
            Storyboard.SetTarget(opacityAnime, c1);
            Storyboard.SetTargetProperty(opacityAnime, new PropertyPath(FrameworkElement.OpacityProperty));
            sb.Children.Add(opacityAnime);

            DoubleAnimationUsingKeyFrames xDobleAnime = new DoubleAnimationUsingKeyFrames();
            SplineDoubleKeyFrame doubleKeyFrame_1 = new SplineDoubleKeyFrame();
            doubleKeyFrame_1.KeyTime = TimeSpan.FromMilliseconds(0);
            // Opening: 60 → 0 over 500 ms. Closing: 0 → 100 over 1000 ms. This X animation is the
            // longest child in both modes, so it decides when Completed fires.
            doubleKeyFrame_1.Value = isOpen ? 60 : 0;
            xDobleAnime.KeyFrames.Add(doubleKeyFrame_1);
            SplineDoubleKeyFrame doubleKeyFrame_2 = new SplineDoubleKeyFrame();
            doubleKeyFrame_2.KeyTime = TimeSpan.FromMilliseconds(gap);
            doubleKeyFrame_2.Value = isOpen ? 0 : 100;
            doubleKeyFrame_2.KeySpline = CreateSpline();
            xDobleAnime.KeyFrames.Add(doubleKeyFrame_2);
            Storyboard.SetTarget(xDobleAnime, c1);
            Storyboard.SetTargetProperty(xDobleAnime, new PropertyPath("RenderTransform.X"));
            sb.Children.Add(xDobleAnime);

            DoubleAnimationUsingKeyFrames yDobleAnime_3 = new DoubleAnimationUsingKeyFrames();
            SplineDoubleKeyFrame doubleKeyFrame_3 = new SplineDoubleKeyFrame();
            doubleKeyFrame_3.KeyTime = TimeSpan.FromMilliseconds(0);
            doubleKeyFrame_3.Value = isOpen ? 0 : 1;
            yDobleAnime_3.KeyFrames.Add(doubleKeyFrame_3);
            SplineDoubleKeyFrame doubleKeyFrame_4 = new SplineDoubleKeyFrame();
            // Closing uses a 0.6 times 1000 = 600 ms fade. With the 200 ms BeginTime set below, it
            // ends at 800 ms, while X keeps moving until 1000 ms.
            doubleKeyFrame_4.KeyTime = TimeSpan.FromMilliseconds(isOpen ? gap : gap * 0.6);
            doubleKeyFrame_4.Value = isOpen ? 1 : 0;
            doubleKeyFrame_4.KeySpline = CreateSpline();
            // Only the closing fade is delayed. When opening, the fade starts at once and its
            // absolute keyframes override the time-zero value of 1.
            if (!isOpen)
            {
                yDobleAnime_3.BeginTime = TimeSpan.FromMilliseconds(gap * 0.2);
            }
            yDobleAnime_3.KeyFrames.Add(doubleKeyFrame_4);
            Storyboard.SetTarget(yDobleAnime_3, c1);
            Storyboard.SetTargetProperty(yDobleAnime_3, new PropertyPath(FrameworkElement.OpacityProperty));
            sb.Children.Add(yDobleAnime_3);

            sb.FillBehavior = FillBehavior.HoldEnd;
            // The callback runs before the element is hidden, so when closing it still sees c1
            // Visible.
            sb.Completed += delegate (object a, EventArgs b)
            {
                animationComplete?.Invoke();

                if (!isOpen)
                {
                    // hide
                    c1.Visibility = Visibility.Hidden;
                }

                // origin
                if (c1.RenderTransform is TranslateTransform translate2)
                {
                    translate2.BeginAnimation(TranslateTransform.XProperty, null);
                    translate2.X = 0;
                }
                sb = null;
            };
            sb.Begin();
        }

        /// <summary>
        /// A pure crossfade that leaves transforms untouched. c1 stays at opacity 0 until 227.5 ms,
        /// then fades to 1 by 650 ms. c2, which may be null, fades from 1 to 0 over the full 650
        /// ms.
        /// </summary>
        public void AnimationSwitchDetailPage(FrameworkElement c1, FrameworkElement c2, Action animationComplete = null)
        {
            c1.Visibility = Visibility.Visible;
            if (c2 != null)
            {
                c2.Visibility = Visibility.Visible;
            }

            // Length in milliseconds. c1 waits for 0.35 of it, which is 227.5 ms.
            double gap = 650;
            Storyboard sb = new Storyboard();
            // There is no separate zero-duration animation here. The first two keyframes both hold
            // 0, which keeps c1 transparent for the opening 227.5 ms.
            DoubleAnimationUsingKeyFrames yDobleAnime_3 = new DoubleAnimationUsingKeyFrames();
            SplineDoubleKeyFrame doubleKeyFrame_1 = new SplineDoubleKeyFrame();
            doubleKeyFrame_1.KeyTime = TimeSpan.FromMilliseconds(0);
            doubleKeyFrame_1.Value = 0;
            yDobleAnime_3.KeyFrames.Add(doubleKeyFrame_1);
            SplineDoubleKeyFrame doubleKeyFrame_2 = new SplineDoubleKeyFrame();
            doubleKeyFrame_2.KeyTime = TimeSpan.FromMilliseconds(gap * 0.35);
            doubleKeyFrame_2.Value = 0;
            yDobleAnime_3.KeyFrames.Add(doubleKeyFrame_2);
            SplineDoubleKeyFrame doubleKeyFrame_3 = new SplineDoubleKeyFrame();
            doubleKeyFrame_3.KeyTime = TimeSpan.FromMilliseconds(gap);
            doubleKeyFrame_3.Value = 1;
            // Only this last segment uses the spline. The segment between the two zero keyframes
            // stays constant at 0.
            doubleKeyFrame_3.KeySpline = CreateSpline();
            yDobleAnime_3.KeyFrames.Add(doubleKeyFrame_3);
            Storyboard.SetTarget(yDobleAnime_3, c1);
            Storyboard.SetTargetProperty(yDobleAnime_3, new PropertyPath(FrameworkElement.OpacityProperty));
            sb.Children.Add(yDobleAnime_3);

            // c2's fade is added only when c2 is given. Otherwise c1 simply fades in.
            if (c2 != null)
            {
                DoubleAnimationUsingKeyFrames yDobleAnime_7 = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame doubleKeyFrame_8 = new SplineDoubleKeyFrame();
                doubleKeyFrame_8.KeyTime = TimeSpan.FromMilliseconds(0);
                doubleKeyFrame_8.Value = 1;
                yDobleAnime_7.KeyFrames.Add(doubleKeyFrame_8);
                SplineDoubleKeyFrame doubleKeyFrame_9 = new SplineDoubleKeyFrame();
                doubleKeyFrame_9.KeyTime = TimeSpan.FromMilliseconds(gap);
                doubleKeyFrame_9.Value = 0;
                doubleKeyFrame_9.KeySpline = CreateSpline();
                yDobleAnime_7.KeyFrames.Add(doubleKeyFrame_9);
                Storyboard.SetTarget(yDobleAnime_7, c2);
                Storyboard.SetTargetProperty(yDobleAnime_7, new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(yDobleAnime_7);
            }

            // No FillBehavior is set, so the Storyboard default of HoldEnd keeps the final
            // opacities after completion. The callback runs before c2 is hidden.
            sb.Completed += delegate (object a, EventArgs b)
            {
                animationComplete?.Invoke();

                if (c2 != null)
                {
                    // hide
                    c2.Visibility = Visibility.Hidden;
                }
            };
            sb.Begin();
        }

        /// <summary>
        /// Drops c1 in from above with a bounce. For example, with controlHeight 200, Y starts at
        /// -200, reaches 0 at 450 ms, overshoots to 30 at 550 ms, swings to -20 at 710 ms and
        /// settles at 0 at 800 ms.
        /// </summary>
        public void OpenGuideControl(FrameworkElement c1, double controlHeight)
        {
            // Removes any opacity animation left by CloseGuideControl, which holds opacity at 0
            // after its fade. Without this, c1 would become Visible but stay transparent.
            c1.BeginAnimation(UIElement.OpacityProperty, null);
            c1.Visibility = Visibility.Visible;

            TranslateTransform transform;
            // An existing TranslateTransform is reused. Any other transform, or none, is replaced
            // by a new one that becomes c1's RenderTransform.
            if (c1.RenderTransform is TranslateTransform)
            {
                transform = c1.RenderTransform as TranslateTransform;
            }
            else
            {
                transform = new TranslateTransform();
                c1.RenderTransform = transform;
            }

            DoubleAnimationUsingKeyFrames anim = new DoubleAnimationUsingKeyFrames();
            // None of these keyframes sets an EasingFunction, so each segment moves linearly
            // between its values.
            EasingDoubleKeyFrame d1 = new EasingDoubleKeyFrame();
            d1.KeyTime = TimeSpan.FromMilliseconds(0);
            // Starts exactly one control height above the resting position, so c1 begins just out
            // of its own slot.
            d1.Value = -controlHeight;
            anim.KeyFrames.Add(d1);
            EasingDoubleKeyFrame d5 = new EasingDoubleKeyFrame();
            d5.KeyTime = TimeSpan.FromMilliseconds(450);
            d5.Value = 0;
            anim.KeyFrames.Add(d5);
            EasingDoubleKeyFrame d2 = new EasingDoubleKeyFrame();
            d2.KeyTime = TimeSpan.FromMilliseconds(550);
            d2.Value = 30;
            anim.KeyFrames.Add(d2);
            EasingDoubleKeyFrame d3 = new EasingDoubleKeyFrame();
            d3.KeyTime = TimeSpan.FromMilliseconds(710);
            d3.Value = -20;
            anim.KeyFrames.Add(d3);
            EasingDoubleKeyFrame d4 = new EasingDoubleKeyFrame();
            d4.KeyTime = TimeSpan.FromMilliseconds(800);
            d4.Value = 0;
            anim.KeyFrames.Add(d4);

            // Applied directly to the transform rather than through a Storyboard. The default
            // HoldEnd keeps Y at 0, and a later call replaces this animation.
            transform.BeginAnimation(TranslateTransform.YProperty, anim);
        }

        /// <summary>
        /// Fades c1 from 1 to 0 over 1600 ms, then hides it. The transform is left as it is, so
        /// OpenGuideControl can reuse it.
        /// </summary>
        public void CloseGuideControl(FrameworkElement c1)
        {
            DoubleAnimationUsingKeyFrames anim = new DoubleAnimationUsingKeyFrames();
            SplineDoubleKeyFrame d1 = new SplineDoubleKeyFrame();
            d1.KeyTime = TimeSpan.FromMilliseconds(0);
            // Always starts from 1, so calling this mid-fade makes the opacity jump back to fully
            // opaque.
            d1.Value = 1;
            anim.KeyFrames.Add(d1);
            SplineDoubleKeyFrame d5 = new SplineDoubleKeyFrame();
            d5.KeyTime = TimeSpan.FromMilliseconds(1600);
            d5.Value = 0;
            d5.KeySpline = CreateSpline();
            anim.KeyFrames.Add(d5);
            // Hides c1 only when the fade reaches its end. Until then the element stays Visible.
            anim.Completed += delegate (object a, EventArgs b)
            {
                c1.Visibility = Visibility.Hidden;
            };

            // Replaces any opacity animation already running on c1. The held 0 that remains
            // afterwards is what OpenGuideControl clears.
            c1.BeginAnimation(UIElement.OpacityProperty, anim);
        }

        /// <summary>
        /// create KeySpline
        /// </summary>
        private KeySpline CreateSpline()
        {
            // Returns a new KeySpline on each call, so every keyframe gets its own instance. The
            // control points give a start slope of 0.1 / 0.25 = 0.4 times linear, then a faster
            // middle and a flat end, so each spline segment eases into its target value.
            KeySpline keySpline = new KeySpline();
            keySpline.ControlPoint1 = new Point(0.25, 0.1);
            keySpline.ControlPoint2 = new Point(0.25, 1);
            return keySpline;
        }
    }
}
