/*
 * Hosts the main panel of the move-to-Android flow and switches between that panel and a detail
 * panel with animations. The constructor stores this instance in the ProgramCaches singleton so
 * other code can reach it. On load it records a usage event, checks the matching navigation button
 * and gives the view model a reference to this view. The detail page is opened and closed through
 * AnimationChooseMenuItemPanel, and btnCancel_Click first lets the detail view model decide
 * whether going back is allowed.
 */
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.SwitchControlAnimation;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel.AndroidViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AndroidTransfer.View.ViewControl.AndroidControl
{
    /// <summary>
    /// IOSMoveToAndroidControl.xaml 的交互逻辑
    /// </summary>
    public partial class IOSMoveToAndroidControl : UserControl
    {
        public IOSMoveToAndroidControl()
        {
            InitializeComponent();
            // A plain assignment, so each new instance replaces the previously cached one.
            ProgramCaches.getInstence().androidMoverMainView = this;
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double dWidth = e.NewSize.Width;
            double dHeight = e.NewSize.Height;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded, so the usage event is recorded each time the control is loaded
            // again.
            UMSReportUseRecordManager.GetInstence().Record(ControlViewEnum.UMS_MoveToAndroid_MainPanel);

            ProgramCaches programCaches = ProgramCaches.getInstence();
            // When the main window is not cached yet, the navigation button is left unchanged.
            if (programCaches.MainWindowObject != null)
                programCaches.MainWindowObject.navBtnControl.moveToAndroidBtn.IsChecked = true;
            // Only a view model of this exact type receives the view reference; any other
            // DataContext is left untouched.
            if (this.DataContext is IOSMoveToAndroidViewModel viewModel)
            {
                (this.DataContext as IOSMoveToAndroidViewModel).MoveToiOSView = this;
            }
        }

        public void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Defaults to true, so going back is allowed whenever the detail panel holds no
            // ToAndroidDetailControl with a ToAndroidDetailViewModel.
            bool isBack = true;
            if (this.P_DetailPanel.Content is ToAndroidDetailControl && (this.P_DetailPanel.Content as ToAndroidDetailControl).DataContext is ToAndroidDetailViewModel)
            {
                // The detail view model's answer decides whether to leave. If it returns false
                // after a button click, nothing happens, but a call as btnCancel_Click(null, null)
                // still closes the detail page.
                isBack = ((this.P_DetailPanel.Content as ToAndroidDetailControl).DataContext as ToAndroidDetailViewModel).OnLastStepCommand(false);
            }
            if (isBack || (sender == null && e == null))
            {
                ProgramCaches.getInstence().MainWindowVM?.SetTopTitle(string.Empty);
                // A null control takes the close branch of AnimationChooseMenuItemPanel.
                AnimationChooseMenuItemPanel(false, null);
            }
        }

        /// <summary>
        /// 切换详情面板动画
        /// </summary>
        /// <param name="isShow"></param>
        /// <param name="userControl"></param>
        public void AnimationChooseMenuItemPanel(bool isShow, UserControl userControl)
        {
            // A null control ignores isShow: the close animation runs, and the content is cleared
            // only in its callback, so the old page stays visible while it animates.
            if (userControl == null)
            {
                SwitchAnimationManager.GetInstance().AnimationCloseDetailPage(this.P_MainGrid, this.P_DetailGrid, () => 
                {
                    this.P_DetailPanel.Content = null;
                });

                return;
            }
            // The new page is made visible and set as content before the enlarge animation starts,
            // so it is already in place when the animation begins.
            if (isShow)
            {
                this.P_DetailPanel.Visibility = Visibility.Visible;
                this.P_DetailPanel.Content = userControl;
            }

            //进入
            if (isShow)
            {
                SwitchAnimationManager.GetInstance().AnimationEnlarge(this.P_DetailGrid, this.P_MainGrid);
            }//返回
            else
            {
                // With isShow false and a non-null control, that control is never placed; the main
                // grid is brought back and the detail content is cleared when the animation ends.
                SwitchAnimationManager.GetInstance().AnimationEnlarge(this.P_MainGrid, this.P_DetailGrid, () =>
                {
                    this.P_DetailPanel.Content = null;
                });
            }
        }
        /// <summary>
        /// 连接到手机界面动画
        /// </summary>
        public void AnimationConnectedPanel()
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            // The VisualBrush draws the live content of moveToiOSControl, and Stretch.None keeps
            // it at its natural size instead of scaling it to the panel.
            VisualBrush visualBrush = new VisualBrush(this.moveToiOSControl.Content as FrameworkElement);
            visualBrush.Stretch = Stretch.None;
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // The rectangle takes the control's ActualWidth and ActualHeight, which stay zero
                // before layout has run.
                drawingContext.DrawRectangle(visualBrush, null, new Rect(0, 0, this.moveToiOSControl.ActualWidth, this.moveToiOSControl.ActualHeight));
                drawingContext.Close();
            }
            this.P_ConnectAnimation1.Background = visualBrush;

            // The call order matches the one used to enter the detail page: P_ConnectAnimation2
            // takes the place of P_DetailGrid, and P_ConnectAnimation1, now painted with the
            // captured content, takes the place of P_MainGrid.
            SwitchAnimationManager.GetInstance().AnimationEnlarge(this.P_ConnectAnimation2, this.P_ConnectAnimation1);
        }
    }
}
