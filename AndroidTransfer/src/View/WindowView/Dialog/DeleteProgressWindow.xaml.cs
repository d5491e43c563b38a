/*
 * Progress dialog with the same looping light sweep as the document-progress window: Loaded sets
 * the bar width, starts the sweep and raises LoadSucessEvent. Each pass animates lightImg's margin
 * to 360 over 1.4 s, and Completed resets it to -100 and restarts while IsAnimation holds.
 * Stopping works differently here. StopWaitAnimation only clears the flag and hides the border.
 * The storyboard is torn down inside MoveStoryboard_Completed when the current pass ends, so the
 * sweep can keep running for up to 1.4 s after a stop.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace AndroidTransfer.View.WindowView.Dialog
{
    /// <summary>
    /// DeleteProgressWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteProgressWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        private bool _isAnimation = false;
        /// <summary>
        /// 是否有动画
        /// </summary>
        public bool IsAnimation
        {
            get { return _isAnimation; }
            set { _isAnimation = value; }
        }
        
        /// <summary>
        /// 加载成功委托
        /// </summary>
        public delegate void LoadSuccessHandler();

        /// <summary>
        /// 加载成功事件
        /// </summary>
        public event LoadSuccessHandler LoadSucessEvent;

        /// <summary>
        /// 构造函数
        /// </summary>
        public DeleteProgressWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 停止等待动画
        /// </summary>
        public void StopWaitAnimation()
        {
            // Does not touch the storyboard; the next Completed sees IsAnimation false and cleans
            // up.
            if (_isAnimation)
            {
                _isAnimation = false;
                waitBorder.Visibility = Visibility.Hidden;
            }
        }
        private Storyboard _moveStoryboard = null;
        /// <summary>
        /// 开始等待动画
        /// </summary>
        public void StartWaitAnimation()
        {
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Built once with a single Completed subscription, then reused for every pass.
                if (_moveStoryboard == null)
                {
                    IsAnimation = true;
                    if (waitBorder.Visibility == Visibility.Hidden)
                    {
                        waitBorder.Visibility = Visibility.Visible;
                    }
                    _moveStoryboard = new Storyboard();
                    ThicknessAnimation animation = new ThicknessAnimation(new Thickness(360, 0, 0, 0), new Duration(TimeSpan.FromSeconds(1.4)));
                    Storyboard.SetTarget(animation, lightImg);
                    Storyboard.SetTargetProperty(animation, new PropertyPath(Image.MarginProperty));
                    _moveStoryboard.Children.Add(animation);
                    _moveStoryboard.FillBehavior = FillBehavior.Stop;
                    _moveStoryboard.Completed += MoveStoryboard_Completed;
                }

                // Begun without the controllable flag, unlike the spinner in the document-progress
                // window.
                lightImg.BeginStoryboard(_moveStoryboard);
            }
            );

        }

        private void MoveStoryboard_Completed(object sender, EventArgs e)
        {
            // Resets the base margin so the next To-only pass starts from -100.
            lightImg.Margin = new Thickness(-100, 0, 0, 0);

            if (IsAnimation)
            {
                StartWaitAnimation();
            }
            else
            {
                IsAnimation = false;
                // The only teardown path. It unhooks the handler and sets the field to null, so a
                // later StartWaitAnimation builds a new storyboard.
                _moveStoryboard.Completed -= MoveStoryboard_Completed;
                _moveStoryboard.Stop();
                _moveStoryboard.Remove(lightImg);
                _moveStoryboard = null;
            }
        }
        /// <summary>
        /// 主面板鼠标按下委托
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// 窗体加载出来委托
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The bar width is set before the first sweep and equals the 360 end margin that the
            // sweep animates to.
            ProgressWidth.Width = 360;
            StartWaitAnimation();
            if (LoadSucessEvent != null)
            {
                LoadSucessEvent();
            }
        }

        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
