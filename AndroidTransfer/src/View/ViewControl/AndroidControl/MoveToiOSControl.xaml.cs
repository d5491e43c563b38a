/*
 * Hosts the move-to-iOS screen. On load it checks the Android navigation button of the cached main
 * window and gives its view model a reference to this view. AnimationConnectedPanel captures the
 * current content into a brush and animates between the two connect panels. The size-changed
 * handler only reads the new size and changes nothing.
 */
using AndroidTransfer.Utilities;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel.AndroidViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AndroidTransfer.View.ViewControl.AndroidControl
{
    /// <summary>
    /// MoveToiOSControl.xaml 的交互逻辑
    /// </summary>
    public partial class MoveToiOSControl : UserControl
    {
        public MoveToiOSControl()
        {
            InitializeComponent();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double dWidth = e.NewSize.Width;
            double dHeight = e.NewSize.Height;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ProgramCaches programCaches = ProgramCaches.getInstence();
            // Nothing is checked when the main window has not been cached yet.
            if (programCaches.MainWindowObject != null)
                programCaches.MainWindowObject.navBtnControl.androidBtn.IsChecked = true;
            // Only a MoveToiOSViewModel DataContext receives the view reference; other contexts
            // are ignored.
            if (this.DataContext is MoveToiOSViewModel viewModel)
            {
                (this.DataContext as MoveToiOSViewModel).MoveToiOSView = this;
            }
        }

        /// <summary>
        /// 连接到手机界面动画
        /// </summary>
        public void AnimationConnectedPanel()
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            // Stretch.None keeps the captured content at its natural size instead of scaling it to
            // P_ConnectAnimation1.
            VisualBrush visualBrush = new VisualBrush(this.moveToiOSControl.Content as FrameworkElement);
            visualBrush.Stretch = Stretch.None;
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // Unlike the move-to-Android control, the rectangle here is sized from
                // P_ConnectAnimation2 and not from moveToiOSControl, and its size is zero until
                // layout has run.
                drawingContext.DrawRectangle(visualBrush, null, new Rect(0, 0, this.P_ConnectAnimation2.ActualWidth, this.P_ConnectAnimation2.ActualHeight));
                drawingContext.Close();
            }
            this.P_ConnectAnimation1.Background = visualBrush;

            // Uses the same call order as IOSMoveToAndroidControl, with P_ConnectAnimation2 first
            // and the brush-painted P_ConnectAnimation1 second.
            Utilities.SwitchControlAnimation.SwitchAnimationManager.GetInstance().AnimationEnlarge(this.P_ConnectAnimation2, this.P_ConnectAnimation1);
        }
    }
}
