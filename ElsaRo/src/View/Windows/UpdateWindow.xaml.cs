/*
 * Drives the update window's visuals. On construction it shows one of two logos depending on the
 * registration state. On load it hands itself to the UpdateViewModel and scales mainPanel to full
 * size over 0.2 seconds. When that scale completes, the view model's WaitCurrVisible becomes
 * Visible and LoadingImge starts spinning, restarting from each Completed event while isTransform
 * stays true, until StopRenderTransform1 ends the loop and hides the image. Activation changes
 * swap the panel's drop shadow, and closing the window also shuts the application when the view
 * model reports IsNeedUpdate.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using ElsaRo.ViewModel.WindowsViewModel;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ElsaRo.View.Windows
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : Window
    {
        /// <summary>
        /// Replaced with a new instance on every activation change rather than edited in place.
        /// </summary>
        DropShadowEffect shadowEffect;
        /// <summary>
        /// Rebuilt on each ExpandNarrowConfirmWindowsAnimation call; its Completed event starts the
        /// spinner.
        /// </summary>
        Storyboard expand_itemDetail_storyboard;
        /// <summary>
        /// 通过此字段控制是否循环旋转
        /// </summary>
        private bool isTransform = true;
        /// <summary>
        /// Story对象
        /// </summary>
        Storyboard rotateStoryboard;

        public UpdateWindow()
        {
            InitializeComponent();
            // The two branches set opposite visibilities, so exactly one of updateLogoPro and
            // updateLogo is shown.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                // 初始化时检测软件是否注册
                if (ToolsBag.RegisterInfo.SoftwareInfo.getInstence().IsRegister)
                {
                    this.updateLogoPro.Visibility = Visibility.Visible;
                    this.updateLogo.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.updateLogoPro.Visibility = Visibility.Collapsed;
                    this.updateLogo.Visibility = Visibility.Visible;
                }
            }));


        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The active window gets a wider, darker shadow: blur 20 and opacity 0.5, against 15
            // and 0.4 when inactive.
            shadowEffect = new DropShadowEffect();
            shadowEffect.BlurRadius = 20;
            shadowEffect.Color = Colors.Black;
            shadowEffect.ShadowDepth = 0.2;
            shadowEffect.Opacity = 0.5;
            this.mainPanel.Effect = shadowEffect;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            shadowEffect = new DropShadowEffect();
            shadowEffect.BlurRadius = 15;
            shadowEffect.Color = Colors.Black;
            shadowEffect.ShadowDepth = 0;
            shadowEffect.Opacity = 0.4;
            this.mainPanel.Effect = shadowEffect;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If DataContext is not an UpdateViewModel, the view model never receives this window.
            // The expand animation still runs, but its completion will not start the spinner.
            UpdateViewModel updateViewModel = this.DataContext as UpdateViewModel;
            if (updateViewModel != null)
            {
                updateViewModel.windowObject = this;
            }
            // Grows the panel from whatever scale it currently has to 1 on both axes.
            ExpandNarrowConfirmWindowsAnimation(1);

        }

        #region 界面拖动事件
        /// <summary>
        /// 窗口鼠标拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }


        #endregion


        #region 界面导航按钮点击事件
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseAboutWindow_Click(object sender, RoutedEventArgs e)
        {
            // The click does nothing unless DataContext is an UpdateViewModel.
            UpdateViewModel viewModel = this.DataContext as UpdateViewModel;
            if (viewModel != null)
            {
                this.Close();
                // When an update is required, closing this window ends the whole application
                // instead of returning to it.
                if (viewModel.IsNeedUpdate && Application.Current != null)
                {
                    Application.Current.Shutdown();
                }
            }
        }
        #endregion


        #region 界面展开收缩的动画
        /// <summary>
        /// 展开收缩动画
        /// </summary>
        /// <param name="toValue"></param>
        public void ExpandNarrowConfirmWindowsAnimation(double toValue)
        {
            // Without a running Application there is no dispatcher, so no animation runs and the
            // spinner is never started.
            if (Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                expand_itemDetail_storyboard = new Storyboard();

                DoubleAnimationUsingKeyFrames scaleXAnimation = new DoubleAnimationUsingKeyFrames();
                EasingDoubleKeyFrame scaleXKeyFrame = new EasingDoubleKeyFrame();
                // Both axes reach toValue at 0.2 s. CircleEase with EaseOut moves fast at first
                // and slows near the end.
                scaleXKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.2));
                scaleXKeyFrame.Value = toValue;
                scaleXKeyFrame.EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseOut };
                scaleXAnimation.KeyFrames.Add(scaleXKeyFrame);
                Storyboard.SetTarget(scaleXAnimation, this.mainPanel);
                // This path requires mainPanel's RenderTransform to expose ScaleX and ScaleY, as a
                // ScaleTransform does.
                Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("RenderTransform.ScaleX"));
                expand_itemDetail_storyboard.Children.Add(scaleXAnimation);

                DoubleAnimationUsingKeyFrames scaleYAnimation = new DoubleAnimationUsingKeyFrames();
                EasingDoubleKeyFrame scaleYKeyFrame = new EasingDoubleKeyFrame();
                scaleYKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.2));
                scaleYKeyFrame.Value = toValue;
                scaleYKeyFrame.EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseOut };
                scaleYAnimation.KeyFrames.Add(scaleYKeyFrame);
                Storyboard.SetTarget(scaleYAnimation, this.mainPanel);
                Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("RenderTransform.ScaleY"));
                expand_itemDetail_storyboard.Children.Add(scaleYAnimation);

                // The handler detaches itself in expand_itemDetail_storyboard_Completed, so it
                // runs once per storyboard.
                expand_itemDetail_storyboard.Completed += new EventHandler(expand_itemDetail_storyboard_Completed);
                // SnapshotAndReplace lets a new call take over from the panel's current scale
                // mid-animation.
                this.mainPanel.BeginStoryboard(expand_itemDetail_storyboard, HandoffBehavior.SnapshotAndReplace);
            }));
        }

        /// <summary>
        /// 动画完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void expand_itemDetail_storyboard_Completed(object sender, EventArgs e)
        {
            // Removing a new delegate works because delegates compare equal when target and method
            // match.
            expand_itemDetail_storyboard.Completed -= new EventHandler(expand_itemDetail_storyboard_Completed);
            UpdateViewModel updateModel = this.DataContext as UpdateViewModel;
            if (updateModel != null)
            {
                updateModel.WaitCurrVisible = Visibility.Visible;
                this.StartRenderTransform1();
            }
        }
        #endregion

        /// <summary>
        /// 开始控件的旋转
        /// </summary>
        public void StartRenderTransform1()
        {
            // Built once and reused for every turn; it is built again only after
            // StopRenderTransform1 has set it to null.
            if (rotateStoryboard == null)
            {
                rotateStoryboard = new Storyboard();
                // One full turn, 0 to 360 degrees, in 1 second. LoadingImge's RenderTransform must
                // have an Angle property, as a RotateTransform does.
                DoubleAnimation doubleAnimation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
                Storyboard.SetTarget(doubleAnimation, LoadingImge);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("RenderTransform.Angle"));
                rotateStoryboard.Children.Add(doubleAnimation);
                //让控件持续旋转的关键在这里 旋转完成时监听一个方法 在这个方法中重新启动动画
                //此种方式还需要注意内存泄漏的情况发生
                rotateStoryboard.Completed += new EventHandler(rotateStoryboard_Completed);
                // With Stop, the angle falls back to its base value when a turn ends, so each
                // restart begins from 0 again.
                rotateStoryboard.FillBehavior = FillBehavior.Stop;
            }
            // The final true makes the storyboard controllable, which the Pause and Remove calls
            // in StopRenderTransform1 need.
            LoadingImge.BeginStoryboard(rotateStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// 如果还是循环状态 就循环动画
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rotateStoryboard_Completed(object sender, EventArgs e)
        {
            // isTransform is only ever set to false here, so after StopRenderTransform1 a later
            // start would spin just one turn.
            if (isTransform)
            {
                this.StartRenderTransform1();
            }
        }
        /// <summary>
        /// 停止控件的旋转
        /// </summary>
        public void StopRenderTransform1()
        {
            //更新状态 停止循环
            isTransform = false;
            // Skipped when the spinner was never started, but the image is still hidden below.
            if (rotateStoryboard != null)
            {
                rotateStoryboard.Pause();
                //暂停动画 移除动画
                rotateStoryboard.Remove(LoadingImge);
                //移除监听事件
                rotateStoryboard.Completed -= rotateStoryboard_Completed;
                //重新赋空Story对象
                rotateStoryboard = new Storyboard();
                rotateStoryboard = null;
            }
            // Hides the spinner whether or not it was running.
            this.LoadingImge.Visibility = Visibility.Collapsed;
            System.GC.Collect();
        }
    }
}
