/*
 * A draggable dialog that may hold a MenuItemModel. OK and the close button only close the window,
 * while the other button asks the device at the model's IP address and port to switch to its app
 * settings view. The window height follows the content panel's height.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AndroidTransfer.Model;
using AdHttpCommLibrary.Communicate;
using System;
using ToolsHelper.SysLog;
using System.Windows.Controls.Primitives;

namespace AndroidTransfer.View.WindowView.Dialog
{
    /// <summary>
    /// Interaction logic for NoDataDialogWindow.xaml
    /// </summary>
    public partial class NoDataDialogWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        /// <summary>
        /// Null when the parameterless constructor is used, in which case FontBtnControl_Click does
        /// nothing.
        /// </summary>
        private MenuItemModel itemModel;

        public NoDataDialogWindow()
        {
            InitializeComponent();
        }

        public NoDataDialogWindow(MenuItemModel _itemModel)
        {
            InitializeComponent();
            this.itemModel = _itemModel;
        }

        /// <summary>
        /// 允许鼠标移动窗体
        /// </summary>
        private void MainPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void topCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void FontBtnControl_Click(object sender, RoutedEventArgs e)
        {
            #region[设置apk权限]
            if (this.itemModel != null)
            {
                LogMessager.WriteInfo("start CheckDevicePermission method.");
                // A failed request is caught and logged, so the click neither throws nor closes
                // the dialog.
                try
                {
                    //switch
                    HttpSendActionToDevice.SendSwitchAPPSettingView(itemModel.IPAddressPort);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Request apk permission exception:" + ex.Message);
                }
            }
            #endregion
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Adds 38 to the panel's new height so the window grows and shrinks with its content.
            this.Height = e.NewSize.Height + 38;
        }
    }
}
