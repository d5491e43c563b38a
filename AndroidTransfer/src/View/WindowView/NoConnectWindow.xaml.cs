/*
 * Connection-help window with USB and Wi-Fi tabs. Loading it reports an analytics event and
 * anchors a Google Play QR popup above the no-app button, and switching tabs swaps the title.
 * Several buttons open help pages, picking a Japanese variant when the culture domain name
 * contains "jp". The Google Play QR code is built the first time the popup opens and then kept in
 * the image control. Two methods fetch QR data from the Wi-Fi device monitor, catching every
 * exception and reporting it to the log and to analytics.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AndroidTransfer.Utilities;
using System.Windows.Threading;
using ToolsHelper.GoogleTracing;

namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// NoConnectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NoConnectWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        public NoConnectWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// isFirst shows the extra description and sets a fixed height of 474;
        /// StackPanel_SizeChanged may later replace that height.
        /// </summary>
        public NoConnectWindow(bool isFirst)
        {
            InitializeComponent();
            if (isFirst)
            {
                WindowsDescription.Visibility = System.Windows.Visibility.Visible;
                this.Height = 474d;
            }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on load, so the analytics event fires whenever the window loads, tagged with
            // the culture domain name as its region.
            string region = LanguageResManager.GetCultureDomainName();
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.ScanQR, "Open Wifi Connect Window", region);
            SetPopup();
        }



        private void fontBtnGuide_Click(object sender, RoutedEventArgs e)
        {
            string culture = LanguageResManager.GetCultureDomainName();
            // The region picks the host part filled into the connectFail_url format: a domain name
            // containing "jp" gives "jp", anything else gives "com". Contains is a substring test,
            // so any name with "jp" inside it matches.
            string mark = "com";
            if (culture.Contains("jp"))
            {
                mark = "jp";
            }

            string url = string.Format(LanguageResManager.GetResourceValue("connectFail_url"), mark);
            if (!string.IsNullOrEmpty(url))
            {

                ToolsHelperView.OpenWebPage(url);
            }
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

        }


        private void topCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void QRLink_Click(object sender, RoutedEventArgs e)
        {
            string culture = LanguageResManager.GetCultureDomainName();
            string url = LanguageResManager.GetResourceValue("WhatIfScanQR");
            if (culture.Contains("jp"))
            {
                url = LanguageResManager.GetResourceValue("WhatIfScanQR_JP");
            }
            ToolsHelperView.OpenWebPage(url);
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Window height tracks the content plus 54; for example, a 420-high panel gives a
            // 474-high window.
            this.Height = e.NewSize.Height + 54;
        }

        private void USBPanel_Checked(object sender, RoutedEventArgs e)
        {
            this.WindowsTitle.Text = LanguageResManager.GetResourceValue("ConnectFail_StepTips");
        }

        private void WiFiPanel_Checked(object sender, RoutedEventArgs e)
        {
            this.WindowsTitle.Text = LanguageResManager.GetResourceValue("ScanQRWindowWifiTitle");
        }

        public void RequestQuickMark()
        {
            try
            {
                var wifiObj = AdHttpCommLibrary.MonitorDevice.ARMonitorHttpWifiDevice.getInstence();
                byte[] buffer = wifiObj.RequestQuickMarkData();
                // With no current Application there is no dispatcher to marshal to, so the method
                // returns. Otherwise the conversion runs on the UI thread and is skipped when no
                // data came back.
                if (Application.Current == null) return;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (buffer != null)
                    {
                        ImageHelper.GetBitmapSource(buffer);
                    }
                });
            }
            catch (Exception ex)
            {
                // Any exception from the request or the conversion is logged and reported as a
                // software error instead of propagating.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Generate QR Image Exception:" + ex.Message);
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.SoftWareError, EventAction.Error, "Generate QR Image Exception:" + ex.Message, true);
            }
            finally
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                    });
                }
            }
        }

        private void QRGenerate()
        {
            try
            {
                // Unlike RequestQuickMark, this does the request and conversion on the calling
                // thread, and the result goes to the converter without a null check.
                ImageHelper.GetBitmapSource(AdHttpCommLibrary.MonitorDevice.ARMonitorHttpWifiDevice.getInstence().RequestQuickMarkData());
                if (Application.Current == null) return;
                Application.Current.Dispatcher.Invoke(() =>
                {
                });
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Generate QR Image Exception:" + ex.Message);
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.SoftWareError, EventAction.Error, "Generate QR Image Exception:" + ex.Message, true);
            }
            finally
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                    });
                }
            }
        }

        private void CanNotScanQR_Click(object sender, RoutedEventArgs e)
        {
            // Same lookup as QRLink_Click: the JP page replaces the default when the domain name
            // contains "jp".
            string culture = LanguageResManager.GetCultureDomainName();
            string url = LanguageResManager.GetResourceValue("WhatIfScanQR");
            if (culture.Contains("jp"))
            {
                url = LanguageResManager.GetResourceValue("WhatIfScanQR_JP");
            }
            ToolsHelperView.OpenWebPage(url);
        }

        private void OtherInstal_Click(object sender, RoutedEventArgs e)
        {
            ToolsHelperView.OpenTipsWindow(new AndroidTransfer.View.WindowView.ConnectHelpWidthOther(), "");
        }

        private void GooglePlayInstal_Click(object sender, RoutedEventArgs e)
        {
            // Closing and then reopening forces the popup to open again and recompute its
            // placement, even when it is already open.
            P_Popup_GoogleCode.IsOpen = false;
            P_Popup_GoogleCode.IsOpen = true;
            // The code is generated only while the image has no source, so later openings reuse
            // the existing image.
            if (P_GoogleCode.Source == null)
            {
                CreateGoogleCode();
            }
        }

        private void CreateGoogleCode()
        {
            // The animation stays visible until the main-thread callback hides it, whether or not
            // a bitmap was produced.
            P_GoogleAnimation.Visibility = System.Windows.Visibility.Visible;
            P_GoogleAnimation.IsChecked = true;
            FunctionInvoke.InvokeByTaskFactory(() =>
            {
                // QR creation and the assignment to P_GoogleCode run on the main thread, because
                // the image control may only be touched there.
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    AndroidTransfer.Utilities.QRCodeManager.QRCodeTool tool = AndroidTransfer.Utilities.QRCodeManager.QRCodeTool.getInstence();
                    tool.CreateQRCodeData(LanguageResManager.GetResourceValue("URL_GooglePlay"), "");
                    if (tool.QRbitmapImg != null)
                        this.P_GoogleCode.Source = tool.QRbitmapImg;
                    P_GoogleAnimation.Visibility = System.Windows.Visibility.Hidden;
                    P_GoogleAnimation.IsChecked = false;
                });
            }, 500);
        }

        private void NoAppBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering opens the popup just as a click would; the handler ignores its arguments,
            // so passing nulls is fine.
            GooglePlayInstal_Click(null, null);
        }

        private void SetPopup()
        {


            P_Popup_GoogleCode.PlacementTarget = NoAppBtn;

            // The placement callback supplies the popup's position relative to NoAppBtn.
            P_Popup_GoogleCode.CustomPopupPlacementCallback += PopupPlacementCallBack;

        }

        /// <summary>
        /// Places the popup directly above the target, centred horizontally. With a 200-wide popup
        /// over a 100-wide target, the offset is (-50, -popupHeight). When the culture domain name
        /// contains "ar", x shifts left by a further target width, giving -150 in the same case.
        /// </summary>
        private CustomPopupPlacement[] PopupPlacementCallBack(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement placement1 = new CustomPopupPlacement(
                     new Point(-(popupSize.Width - targetSize.Width) / 2, -popupSize.Height),
                     PopupPrimaryAxis.None);


            if (LanguageResManager.GetCultureDomainName().Contains("ar"))
            {
                placement1 = new CustomPopupPlacement(
                                    new Point(-(popupSize.Width + targetSize.Width) / 2, -popupSize.Height),
                                    PopupPrimaryAxis.None);
            }

            CustomPopupPlacement[] ttplaces =
                           new CustomPopupPlacement[] { placement1 };
            return ttplaces;
        }
    }
}
