/*
 * Shows a QR-code window for installing the app, with instruction images picked by the current UI
 * language. On Loaded it picks a language suffix, loads the two step images, then starts
 * generating the download QR code while a progress ring spins. A second, Google Play QR code is
 * built only when its popup is first opened, from a button click or from the mouse entering
 * NoAppBtn. Both codes come from the one QRCodeTool instance: each call creates the data and then
 * reads QRbitmapImg at once. The popup sits above NoAppBtn, with its position worked out in
 * PopupPlacementCallBack.
 */
namespace AndroidTransfer.View.WindowView
{
    using AndroidTransfer.Controls;
    using AndroidTransfer.Utilities;
    using CloudModernUI.Windows.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Effects;

    public partial class OpenQRCodeWindow : ModernWindow
    {
        public OpenQRCodeWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The window height follows the StackPanel's measured height, so the window grows or
        /// shrinks with its content.
        /// </summary>
        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.Height = e.NewSize.Height;
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove only works while the left button is down, so the check keeps plain mouse
            // moves from calling it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                base.DragMove();
            }
        }
        private void IKnowButton_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                base.DragMove();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The ring is shown before QRGenerate starts and is hidden again in QRGenerate's
            // finally block.
            this.progressRing.Visibility = Visibility.Visible;
            this.progressRing.IsChecked = true;
            //語言添加
            string pDomainName = LanguageResManager.GetCultureDomainName();
            // The checks run in order and the first match wins, so a name containing both "ar" and
            // "en" gets "_ar". Any name matching none of the listed codes falls back to "_zh". For
            // example "fr-FR" becomes "_fr", and "ko-KR" becomes "_zh".
            if (pDomainName.Contains("ar"))
            {
                pDomainName = "_ar";
            }else if (pDomainName.Contains("de"))
            {
                pDomainName = "_de";
            }else if (pDomainName.Contains("en"))
            {
                pDomainName = "_en";
            }else if (pDomainName.Contains("es"))
            {
                pDomainName = "_es";
            }else if (pDomainName.Contains("fr"))
            {
                pDomainName = "_fr";
            }else if (pDomainName.Contains("jp"))
            {
                pDomainName = "_jp";
            }
            else
            {
                pDomainName = "_zh";
            }
            // Resource keys are a fixed prefix plus the suffix, e.g. "NoConnectStep1_de"; step2Img
            // shows Step1 and step3Img shows Step2.
            this.step2Img.Source = LanguageResManager.GetImageSourceValue("NoConnectStep1" + pDomainName);
            this.step3Img.Source = LanguageResManager.GetImageSourceValue("NoConnectStep2" + pDomainName);
            this.QRGenerate();
            this.SetPopup();
        }

        /// <summary>
        /// 产生二维码
        /// </summary>
        private void QRGenerate()
        {

            // The outer call goes through FunctionInvoke with 500 as its second argument. The
            // inner InvokeByMainThread wraps all the work that sets properties on qrImg and
            // progressRing.
            FunctionInvoke.InvokeByTaskFactory(delegate
            {
                FunctionInvoke.InvokeByMainThread(delegate
                {
                    try
                    {
                        // The instance is shared with CreateGoogleCode, so QRbitmapImg is read
                        // straight after CreateQRCodeData, before another call can replace it.
                        Utilities.QRCodeManager.QRCodeTool getInstence = Utilities.QRCodeManager.QRCodeTool.getInstence();
                        getInstence.CreateQRCodeData(LanguageResManager.GetResourceValue("URL_DwonloadApk"), "");
                        // If no bitmap was produced, qrImg keeps its previous Source and only the
                        // ring is hidden.
                        if (getInstence.QRbitmapImg != null)
                        {
                            this.qrImg.Source = getInstence.QRbitmapImg;
                        }
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Create QR code failde, Message: " + ex.Message);
                    }
                    finally
                    {
                        // Because this is in finally, the ring stops even when creating the code
                        // throws and only a log line is written.
                        this.progressRing.Visibility = Visibility.Collapsed;
                        this.progressRing.IsChecked = false;
                    }

                });
            }, 500);
        }
        #region 跳转到网页
        /// <summary>
        /// 跳转到网页
        /// </summary>
        private void CanNotScanQR_Click(object sender, RoutedEventArgs e)
        {
            var lang = LanguageResManager.GetCultureDomainName();
            string what_if_scan_QR = LanguageResManager.GetResourceValue("WhatIfScanQR");
            // Culture names containing "jp" get the WhatIfScanQR_JP page; all others use
            // WhatIfScanQR.
            if (lang.Contains("jp"))
                what_if_scan_QR = LanguageResManager.GetResourceValue("WhatIfScanQR_JP");
            ToolsHelperView.OpenWebPage(what_if_scan_QR);
        }

        private void GooglePlayInstal_Click(object sender, RoutedEventArgs e)
        {
            // Closing and then reopening the popup makes WPF place it again, so it runs
            // PopupPlacementCallBack even if it was already open.
            this.P_Popup_GoogleCode.IsOpen = false;
            this.P_Popup_GoogleCode.IsOpen = true;
            // The code is generated lazily, once. If a run leaves Source null, the next open tries
            // again.
            if (this.P_GoogleCode.Source == null)
            {
                CreateGoogleCode();
            }
        }

        private void CreateGoogleCode()
        {
            this.P_GoogleAnimation.Visibility = Visibility.Visible;
            this.P_GoogleAnimation.IsChecked = true;
            FunctionInvoke.InvokeByTaskFactory(delegate
            {
                FunctionInvoke.InvokeByMainThread(delegate
                {
                    Utilities.QRCodeManager.QRCodeTool getInstence = Utilities.QRCodeManager.QRCodeTool.getInstence();
                    getInstence.CreateQRCodeData(LanguageResManager.GetResourceValue("URL_GooglePlay"), "");
                    if (getInstence.QRbitmapImg != null)
                    {
                        this.P_GoogleCode.Source = getInstence.QRbitmapImg;
                    }
                    this.P_GoogleAnimation.Visibility = Visibility.Collapsed;
                    this.P_GoogleAnimation.IsChecked = false;
                });
            }, 500);
        }

        private void NoAppBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // The handler ignores its sender and args, so passing null is enough to open the popup
            // on hover.
            GooglePlayInstal_Click(null, null);
        }
        #endregion

        #region popup callback
        private void SetPopup()
        {
            this.P_Popup_GoogleCode.PlacementTarget = NoAppBtn;
            // Runs from Window_Loaded, so the target and callback are set before the popup can
            // first open.
            this.P_Popup_GoogleCode.CustomPopupPlacementCallback += PopupPlacementCallBack;
        }

        /// <summary>
        /// Places the popup above the target, with y equal to minus the popup height. Take a popup
        /// 200 wide and a target 80 wide. Normally x = -(200-80)/2 = -60, which centres the popup
        /// on the target. For cultures containing "ar", x = -(200+80)/2 = -140 instead. Only one
        /// placement is returned, so WPF has no fallback position.
        /// </summary>
        private CustomPopupPlacement[] PopupPlacementCallBack(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement[] placemants = new CustomPopupPlacement[1];
            if (LanguageResManager.GetCultureDomainName().Contains("ar"))//阿拉伯特殊处理
            {
                placemants[0] = new CustomPopupPlacement(new Point(-(popupSize.Width + targetSize.Width) / 2, -popupSize.Height), PopupPrimaryAxis.None);
            }
            else
            {
                placemants[0] = new CustomPopupPlacement(new Point(-(popupSize.Width - targetSize.Width) / 2, -popupSize.Height), PopupPrimaryAxis.None);
            }
            return placemants;
        }
        #endregion
    }
}
