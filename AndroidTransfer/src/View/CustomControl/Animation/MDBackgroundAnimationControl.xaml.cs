/*
 * Fits two curves to the control's width whenever its size changes and gives them to the icon
 * controls. SizeChanged parses both Bézier paths, then InitIconPath sets the current width as
 * StopLeft on each listed icon and assigns the curves to some of them. On any exception the
 * control switches to a static background image and hides the animation panel. It also clears the
 * flag, so no later resize tries again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AndroidTransfer.Controls;
using System.Windows.Media.Animation;
using AndroidTransfer.Utilities;
using ToolsHelper.SysLog;

namespace AndroidTransfer.View.CustomControl.Animation {
    public partial class MDBackgroundAnimationControl : UserControl {
        Geometry path1;
        Geometry path2;
        /// <summary>
        /// Once false it is never set back to true, so the static fallback is permanent.
        /// </summary>
        private bool isUseAnimation = true;
        public MDBackgroundAnimationControl() {
            InitializeComponent();
        }

        private void InitIconPath() {
            this.Icon1.StopLeft = this.ActualWidth;
            this.Icon2.StopLeft = this.ActualWidth;
            this.Icon3.StopLeft = this.ActualWidth;
            this.Icon4.StopLeft = this.ActualWidth;
            this.Icon5.StopLeft = this.ActualWidth;
            this.Icon6.StopLeft = this.ActualWidth;
            this.Icon7.StopLeft = this.ActualWidth;
            this.Icon8.StopLeft = this.ActualWidth;
            this.Icon9.StopLeft = this.ActualWidth;
            this.Icon10.StopLeft = this.ActualWidth;
            this.Icon11.StopLeft = this.ActualWidth;
            this.Icon13.StopLeft = this.ActualWidth;
            // Icons 1, 5, 11 and 13 share path1, and icons 6 and 7 share path2. The other icons
            // above receive only StopLeft.
            this.Icon1.PathG = path1;
            this.Icon5.PathG = path1;
            this.Icon11.PathG = path1;
            this.Icon13.PathG = path1;
            this.Icon6.PathG = path2;
            this.Icon7.PathG = path2;           

        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (isUseAnimation) {
                double newWhth = e.NewSize.Width;
                try {
                    // For a width of 600 this yields "M0,60 C200,0 300,135 600,50". Math.Floor
                    // keeps the control points at whole numbers: a third and a half of the width.
                    path1 = Geometry.Parse(string.Format("M0,60 C{0},0 {1},135 {2},50", Math.Floor((newWhth / 3)), Math.Floor(newWhth / 2), newWhth));
                    path2 = Geometry.Parse(string.Format("M0,120 C{0},135 {1},40 {2},130", Math.Floor((newWhth / 3)), Math.Floor(newWhth / 2), newWhth));
                    InitIconPath();
                } catch (Exception ex) {
                    Background_Img.Source = LanguageResManager.GetImageSourceValue("MD_Backgroud_MainImage_Static");
                    AnimationPanel.Visibility = Visibility.Hidden;
                    isUseAnimation = false;
                    LogMessager.WriteDebug("Main Animation Error, Width:" + newWhth);
                    LogMessager.WriteDebug("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteDebug("Message:" + ex.Message);
                }
            }
        }
    }
}
