/*
 * Builds two cubic Bézier curves scaled to the control's width and assigns them to the XAML icons'
 * PathG, also setting each icon's StopLeft to that width. Each size change rebuilds both curves
 * and reapplies them through InitIconPath. If building the curves throws, the control switches for
 * good to a static background image, hides the animation panel and logs the width and the error.
 */
using AndroidTransfer.Controls;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ToolsHelper;
using ToolsHelper.SysLog;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.View.CustomControl.Animation
{
    /// <summary>
    /// AMBackgroundAnimationControl.xaml 的交互逻辑
    /// </summary>
    public partial class AMBackgroundAnimationControl : UserControl
    {
        public AMBackgroundAnimationControl()
        {
            InitializeComponent();
        }

        Geometry path1;
        Geometry path2;

        /// <summary>
        /// Must run after path1 and path2 are rebuilt, because it copies their current references
        /// into the icons. StopLeft reads ActualWidth, which already holds the new size when
        /// SizeChanged is raised.
        /// </summary>
        private void InitIconPath()
        {
            Icon1.StopLeft = this.ActualWidth;
            Icon2.StopLeft = this.ActualWidth;
            Icon3.StopLeft = this.ActualWidth;
            Icon4.StopLeft = this.ActualWidth;
            Icon5.StopLeft = this.ActualWidth;
            Icon6.StopLeft = this.ActualWidth;
            Icon7.StopLeft = this.ActualWidth;
            Icon8.StopLeft = this.ActualWidth;
            Icon9.StopLeft = this.ActualWidth;
            Icon10.StopLeft = this.ActualWidth;
            Icon11.StopLeft = this.ActualWidth;

            Icon3.PathG = path1;
            Icon9.PathG = path1;
            Icon12.PathG = path1;
            Icon6.PathG = path2;
            Icon4.PathG = path2;
            Icon11.PathG = path2;
        }
        /// <summary>
        /// Cleared only in the catch below and never set back, so after one failure every later
        /// resize skips the path rebuild.
        /// </summary>
        bool isUseAnimation=true;
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (isUseAnimation)
            {
                double width = e.NewSize.Width;
                try
                {
                    // InvariantCulture keeps a '.' decimal point so it cannot clash with the
                    // commas between coordinates. For width 900 this gives "M0,60 C300,0 450,135
                    // 900,50", a curve from the left edge to the right edge.
                    path1 = Geometry.Parse(string.Format(CultureInfo.InvariantCulture, "M0,60 C{0},0 {1},135 {2},50", Math.Floor(width / 3), Math.Floor(width / 2), width));

                    // Same scaling as path1 but lower on the control, starting at y 120 and ending
                    // at y 130; for width 900 the end point is 900,130.
                    path2 = Geometry.Parse(string.Format(CultureInfo.InvariantCulture, "M0,120 C{0},135 {1},40 {2},130", Math.Floor(width / 3), Math.Floor(width / 2), width));
                    InitIconPath();
                }
                catch (Exception ex)
                {
                    // Fallback: a static image replaces the collapsed animation panel.
                    Background_Img.Source = LanguageResManager.GetImageSourceValue("AM_Backgroud_MainImage_Static");
                    AnimationPanel.Visibility = System.Windows.Visibility.Collapsed;
                    isUseAnimation = false;
                    LogMessager.WriteDebug("Main Animation Error, Width:" + width);
                    LogMessager.WriteDebug("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteDebug("Message:" + ex.Message);
                }
            }

        }
    }
}
