/*
 * Progress dialog that shows a light image sweeping across a bar on a loop until StopWaitAnimation
 * is called. Window_Loaded starts the sweep and then raises LoadSucessEvent, so subscribers run
 * with the animation already begun. Each pass moves lightImg's margin to 360 over 1.4 s. Because
 * FillBehavior is Stop, the margin snaps back, and the Completed handler resets it to -100 and
 * starts the next pass while IsAnimation is true. The single storyboard is built once, reused
 * across passes, and torn down by StopStoryboard.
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
    /// AppDocProgressWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AppDocProgressWindow : CloudModernUI.Windows.Controls.ModernWindow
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
        public AppDocProgressWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 停止等待动画
        /// </summary>
        public void StopWaitAnimation()
        {
            if (_isAnimation)
            {
                _isAnimation = false;
                StopStoryboard();
                waitBorder.Visibility = Visibility.Hidden;
            }
        }
        private Storyboard _moveStoryboard = null;
        /// <summary>
        /// 开始等待动画
        /// </summary>
        public void StartWaitAnimation()
        {
            // With no current Application (for example during shutdown) there is no dispatcher to
            // use, so the call is skipped.
            if (Application.Current == null) 
            {
                return;
            }

            // Invoke runs the body synchronously on the UI thread, so this method may be called
            // from a worker thread.
            Application.Current.Dispatcher.Invoke(() =>
                {
                    // The storyboard and its Completed subscription are created only once; later
                    // calls from MoveStoryboard_Completed reuse them, which keeps the handler from
                    // being attached twice.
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

                    // Begun as controllable so StopStoryboard can Stop and Remove it by element.
                    lightImg.BeginStoryboard(_moveStoryboard, HandoffBehavior.SnapshotAndReplace, true);
                }
            );
        }

        private void MoveStoryboard_Completed(object sender, EventArgs e)
        {
            // Because the animation sets only To, each pass starts from this base value: it sweeps
            // from -100 to 360, which is 460 units in 1.4 s.
            lightImg.Margin = new Thickness(-100, 0, 0, 0);

            // StopWaitAnimation normally detaches this handler first. This else branch covers
            // IsAnimation being set false through the property alone.
            if (IsAnimation)
            {
                StartWaitAnimation();
            }
            else
            {
                IsAnimation = false;
                StopStoryboard();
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
            StartWaitAnimation();
            if (LoadSucessEvent != null)
            {
                LoadSucessEvent();
            }
        }
        /// <summary>
        /// Unhooking Completed first keeps this storyboard from calling back into the loop; setting
        /// it to null makes the next StartWaitAnimation build a fresh one.
        /// </summary>
        void StopStoryboard()
        {
            if (_moveStoryboard != null)
            {
                _moveStoryboard.Completed -= MoveStoryboard_Completed;
                _moveStoryboard.Stop(lightImg);
                _moveStoryboard.Remove(lightImg);
                _moveStoryboard = null;
            }
        }

        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
