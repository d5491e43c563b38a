/*
 * Shows a help dialog offering the Google Play page, a direct APK download link, and a QR code of
 * that same download link. Loading the window starts QR generation, which shows a busy animation
 * until the image is set or generation fails. The window is dragged by moving the mouse with the
 * left button held.
 */
namespace AndroidTransfer.View.WindowView
{
    using AndroidTransfer.Utilities;
    using AndroidTransfer.Utilities.QRCodeManager;
    using CloudModernUI.Windows.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class ConnectHelpWidthOther : ModernWindow
    {
        public ConnectHelpWidthOther()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CreateQRCode();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void Grid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                base.DragMove();
            }
        }

        private void CreateQRCode()
        {
            this.P_QRAnimation.Visibility = Visibility.Visible;
            this.P_QRAnimation.IsChecked = true;

            // The work is handed to a task with 500 passed along, then marshalled back to the main
            // thread because the QR image and the animation are UI elements.
            FunctionInvoke.InvokeByTaskFactory(() =>
            {
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    try
                    {
                        QRCodeTool qrTool = QRCodeTool.getInstence();

                        qrTool.CreateQRCodeData(LanguageResManager.GetResourceValue("URL_DwonloadApk"), "");
                        // The image is assigned only when the tool produced a bitmap; otherwise
                        // the image element keeps whatever source it had.
                        if (qrTool.QRbitmapImg != null)
                        {
                            this.P_QRImg.Source = qrTool.QRbitmapImg;
                        }
                    }
                    catch(Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Create QR code failde, Message: " + ex.Message);
                    }

                    finally
                    {
                        this.P_QRAnimation.Visibility = Visibility.Collapsed;
                        this.P_QRAnimation.IsChecked = false;
                    }
                });
            }, 500);
        }

        private void OpenGooglePlay_Click(object sender, RoutedEventArgs e)
        {
            ToolsHelperView.OpenWebPage(LanguageResManager.GetResourceValue("URL_GooglePlay"));
        }

        private void OpenApkDownload_Click(object sender, RoutedEventArgs e)
        {
            ToolsHelperView.OpenWebPage(LanguageResManager.GetResourceValue("URL_DwonloadApk"));
        }
    }
}
