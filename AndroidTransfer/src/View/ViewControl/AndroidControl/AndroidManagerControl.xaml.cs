/*
 * Code-behind for the connected-device panel, which expects its DataContext to be an
 * AndroidDeviceViewModel. Menu clicks and the export, import and file-manager buttons are
 * forwarded to that view model. Export and import are refused with a two-second popup tip while
 * the view model reports its device button disabled. The control also runs the open and close
 * animation that swaps the right-hand detail panel with the tool panel.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.SwitchControlAnimation;
using AndroidTransfer.ViewModel.AndroidViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AndroidTransfer.View.ViewControl.AndroidControl
{
    /// <summary>
    /// AndroidManagerControl.xaml 的交互逻辑
    /// </summary>
    public partial class AndroidManagerControl : UserControl
    {
        /// <summary>
        /// Timer that closes the tip popup; it is null whenever no tip countdown is running.
        /// </summary>
        private DispatcherTimer _timer;
        public AndroidManagerControl()
        {
            InitializeComponent();
        }

        #region [页面交互]
        private void MenuButtonControl_Click(object sender, RoutedEventArgs e)
        {
            Controls.HomeMenuBtnControl btnControl = sender as Controls.HomeMenuBtnControl;
            AndroidDeviceViewModel iOSDeviceVM = this.DataContext as AndroidDeviceViewModel;
            // The click is forwarded only when both the view model and a MenuItemModel on the
            // clicked button are present.
            if (iOSDeviceVM != null && btnControl.DataContext is MenuItemModel)
            {
                MenuItemModel menuModel = btnControl.DataContext as MenuItemModel;
                iOSDeviceVM.OnClickMenuToView(menuModel);
            }
        }

        private void SetPupopMessageTip(Button button, string message)
        {
            // An open tip is closed and its timer dropped first, so a new message restarts the
            // full two seconds; for example, a second tip shown at 1.5 s stays open until 3.5 s.
            if (popupMessage.IsOpen)
            {
                if (_timer != null)
                {
                    _timer.Stop(); _timer = null;
                }
                popupMessage.IsOpen = false;
            }
            txtPopupTips.Text = message;
            popupMessage.PlacementTarget = button;
            popupMessage.IsOpen = true;
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += OnWaitTime;
                _timer.Interval = TimeSpan.FromSeconds(2);
            }
            _timer.Start();
        }

        private void OnWaitTime(object sender, EventArgs e)
        {
            // The timer is discarded, not only stopped, so the next tip builds a fresh one.
            if (_timer != null)
            {
                _timer.Stop(); _timer = null;
            }
            if (popupMessage.IsOpen)
                popupMessage.IsOpen = false;
        }

        #endregion

        #region [工具交互]
        //导出到电脑
        private void contentToPCBtn_Click(object sender, RoutedEventArgs e)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("===============================click android contentToPC to selected device.");
            OperationDeviceData(CommandType.ContentToPC, sender);
        }

        //从电脑导入
        private void ImportToDeviceBtn_Click(object sender, RoutedEventArgs e)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("===============================click android import to selected device.");
            OperationDeviceData(CommandType.AddToDevice, sender);
        }

        private void fileManagerBtn_Click(object sender, RoutedEventArgs e)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("===============================click android fileManagerBtn.");
            OperationDeviceData(CommandType.FileManager, sender);
        }

        private void OperationDeviceData(CommandType operationType, object sender)
        {
            AndroidDeviceViewModel viewModel = this.DataContext as AndroidDeviceViewModel;
            if (viewModel == null)
            {
                return;
            }

            // The file manager skips the readiness check. The other commands show the loading tip
            // on the clicked button and stop there while ThisDeviceBtnEnabled is false.
            if (operationType != CommandType.FileManager)
            {
                Button button = sender as Button;
                if (!viewModel.ThisDeviceBtnEnabled)
                {
                    SetPupopMessageTip(button, LanguageResManager.GetResourceValue("MSG_Loading_devicedata"));
                    return;
                }
             }

            if (viewModel != null) viewModel.OperationDeviceData(operationType);
        }

        #endregion


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading records a usage event for the main connected panel and clears the window's
            // top title.
            UMSReportUseRecordManager.GetInstence().Record(ControlViewEnum.UMS_ConnectedMainPanel);
            ProgramCaches.getInstence().MainWindowVM.SetTopTitle("");
        }



        /// <summary>
        /// 右侧功能展开动画
        /// </summary>
        /// <param name="isOpenControl"></param>
        public void AnimationDetailPanel(bool isOpenControl)
        {
            if (isOpenControl)
            {
                SwitchAnimationManager.GetInstance().AnimationOpenDetailPage(P_DetailPanel, P_ToolPanel, null);
            }
            else
            {
                // Closing clears the title. The view model's DetailControl is reset in the
                // callback handed to the close animation rather than immediately here.
                ProgramCaches.getInstence().MainWindowVM?.SetTopTitle("");
                SwitchAnimationManager.GetInstance().AnimationCloseDetailPage(P_ToolPanel, P_DetailPanel, () =>
                {
                    if (this.DataContext is AndroidDeviceViewModel viewModel)
                    {
                        viewModel.DetailControl = null;
                    }
                });
            }
        }

    }
}
