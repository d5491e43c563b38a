/*
 * A transfer dialog that loops a light image across a track while work is pending and exposes
 * LoadSucessEvent and CloseEvent to callers. Loaded sets the track to 360 wide, starts the loop
 * and then raises LoadSucessEvent; the close button only raises CloseEvent. Each 1.4-second pass
 * ends in MoveStoryboard_Completed, which resets the image and starts again while IsAnimation is
 * true. StopWaitAnimation clears that flag and hides the border, so the pass in progress becomes
 * the last and the storyboard is released.
 */
using AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace AndroidTransfer.View.WindowView.Dialog
{
    /// <summary>
    /// Interaction logic for TransferFastDriveWindow.xaml
    /// </summary>
    public partial class TransferFastDriveWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        public TransferFastDriveWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by StartWaitAnimation and cleared by StopWaitAnimation; it is read at the end of
        /// each pass to decide whether to repeat.
        /// </summary>
        private bool _isAnimation;
        /// <summary>
        /// Built on the first start and reused for every repeat, then set to null when the loop
        /// ends so a later start builds a fresh one.
        /// </summary>
        private Storyboard _moveStoryboard;

        public bool IsAnimation
        {
            get { return _isAnimation; }
            set { _isAnimation = value; }
        }

        #region [自有事件]
        // 委托
        public delegate void LoadSuccessHandler();        // 加载成功时触发

        public delegate void CloseHandler();               // 终止转移时触发

        public event LoadSuccessHandler LoadSucessEvent;   // 自造一个委托的引用

        public event CloseHandler CloseEvent;               // 创建事件处理程序
        #endregion

        #region StopWaitAnimation 快传消失

        /// <summary>
        /// 安卓快传统计loading
        /// </summary>
        public void StopWaitAnimation()
        {
            if (_isAnimation)
            {
                _isAnimation = false;
                waitBorder.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #region StartWaitAnimation 快传出现
        /// <summary>
        /// 安卓快传统计loading加载
        /// </summary>
        public void StartWaitAnimation()
        {
            if (Application.Current == null)
            {
                return;
            }
            // Invoke runs the work on the UI thread and blocks the caller until it finishes, so
            // this method can be called from any thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (_moveStoryboard == null)
                {
                    IsAnimation = true;
                    if (waitBorder.Visibility == Visibility.Hidden)
                    {
                        waitBorder.Visibility = Visibility.Visible;
                    }
                    _moveStoryboard = new Storyboard();
                    // The Margin animates from its current value to a left margin of 360, carrying
                    // the image across the 360-wide track set in Window_Loaded.
                    Thickness endThickness = new Thickness(360.0, 0, 0, 0);
                    Duration duration = new Duration(TimeSpan.FromSeconds(1.4));
                    ThicknessAnimation threadAnimation = new ThicknessAnimation(endThickness, duration);

                    Storyboard.SetTarget(threadAnimation, lightImg);
                    Storyboard.SetTargetProperty(threadAnimation, new PropertyPath(FrameworkElement.MarginProperty));
                    _moveStoryboard.Children.Add(threadAnimation);

                    // With Stop, the margin drops its animated value after each pass instead of
                    // holding at 360, so the value set in the Completed handler takes effect.
                    _moveStoryboard.FillBehavior = FillBehavior.Stop;
                    _moveStoryboard.Completed += MoveStoryboard_Completed;
                }
                lightImg.BeginStoryboard(_moveStoryboard);
            }));
        }
        #endregion

        #region MoveStoryboard_Completed
        private void MoveStoryboard_Completed(object sender, EventArgs e)
        {
            // Each next pass starts off to the left at -100 and sweeps to 360.
            lightImg.Margin = new Thickness(-100, 0, 0, 0);
            if (IsAnimation)
            {
                // The storyboard still exists, so StartWaitAnimation only begins it again.
                StartWaitAnimation();
            }
            else
            {
                IsAnimation = false;
                // The handler is detached and the storyboard removed from lightImg before the
                // reference is cleared, so a later start builds a new storyboard with a single
                // handler.
                _moveStoryboard.Completed -= MoveStoryboard_Completed;
                _moveStoryboard.Stop();
                _moveStoryboard.Remove(lightImg);
                _moveStoryboard = null;
            }
        }
        #endregion

        #region MainPanel_MouseLeftButtonDown 允许鼠标移动窗体
        /// <summary>
        /// 允许鼠标移动窗体
        /// </summary>
        private void MainPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        #endregion

        #region [窗体加载-Window_Loaded]
        /// <summary>
        /// 窗体加载
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ProgressWidth.Width = 360;
            StartWaitAnimation();  // 快传滚动条loading
            // Raised after the loop has started, so subscribers run while the loading image is
            // already moving.
            if (LoadSucessEvent != null)
            {
                LoadSucessEvent();
            }
        }
        #endregion

        #region [关闭事件] 快传关闭
        /// <summary>
        /// 快传关闭
        /// </summary>
        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            // The window does not close itself here; any closing is left to CloseEvent
            // subscribers.
            if (CloseEvent != null)
            {
                CloseEvent();
            }
        }
        #endregion
    }
}
