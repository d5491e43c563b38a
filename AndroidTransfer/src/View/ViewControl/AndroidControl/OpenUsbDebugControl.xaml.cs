/*
 * Shows the steps for turning on USB debugging. When the control loads, and again on each
 * language-change notification, it rebuilds a tip line from localized text followed by an inline
 * button that opens the MTP help window. It also picks five step images by matching the current
 * culture domain name. A separate button handler formats a localized web address with either the
 * culture name or "com" and opens it in the browser. The refresh handler is added to the shared
 * RadioNotification instance when the control loads, so later language switches redraw the text
 * and images without reloading the control.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AndroidTransfer.View.ViewControl.AndroidControl
{
    /// <summary>
    /// OpenUsbDebugControl.xaml 的交互逻辑
    /// </summary>
    public partial class OpenUsbDebugControl : UserControl
    {
        public OpenUsbDebugControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds txtCheckUsb from scratch, so a call after a language switch replaces the
        /// earlier text and button. The color is reapplied here because it also comes from the
        /// language resources.
        /// </summary>
        private void OpenUsbDebugControl_UpdateLanguageEvent()
        {
            if (txtCheckUsb.Inlines != null)
            {
                // Clearing first keeps a second call from leaving the old-language run and button
                // in front of the new ones.
                txtCheckUsb.Inlines.Clear();
            }
            txtCheckUsb.Foreground = LanguageResManager.GetBrushValue("RoutineFontColor");
            txtCheckUsb.FontSize = 14;
            txtCheckUsb.Padding = new Thickness(0);
            Run r1 = new Run();
            r1.Text = LanguageResManager.GetResourceValue("OpenDebugging_Tips");
            txtCheckUsb.Inlines.Add(r1);
            // The button is added to the same Inlines collection as the text run, so it flows at
            // the end of the sentence. The bottom alignment, the 4-unit left gap and the -4 bottom
            // margin position it against that text.
            FontButtonControl btn =  UITools.CreateReviewBtn("ViewFileBtnStyle");
            btn.VerticalAlignment = VerticalAlignment.Bottom;
            btn.Margin = new Thickness(4, 0, 0, -4);
            btn.FontSize = 14;
            btn.ButtonText = LanguageResManager.GetResourceValue("OpenDebugging_Tips_1");
            // The command ignores its parameter and only opens the MTP window.
            btn.Command = new RelayCommand(delegate(object parms)
            {
                OnOpenUsbMTPCommandMethod();
            });
            txtCheckUsb.Inlines.Add(btn);
            // Images are refreshed here as well, so a language change updates them together with
            // the text.
            SetTipsImage();
        }

        /// <summary>
        /// Runs the refresh once for the current language, then subscribes it to the app-wide
        /// language notification so later switches call it again.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            OpenUsbDebugControl_UpdateLanguageEvent();
            RadioNotification.getInstence().UpdateLanguageEvent += OpenUsbDebugControl_UpdateLanguageEvent;
            SetTipsImage();
        }

        /// <summary>
        /// Chooses the image suffix by substring match on the culture domain name, checked in the
        /// order ar, zh, de, fr, jp, es. The first match wins, and a name containing none of them
        /// falls back to the _en images. For example, a name containing "de" but not "ar" or "zh"
        /// loads OpenUsbDebug_Tips1_de through OpenUsbDebug_Tips5_de. Because Contains is used, a
        /// name containing two of these codes takes the earlier one in that order.
        /// </summary>
        private void SetTipsImage()
        {
            string culDomainName = LanguageResManager.GetCultureDomainName();
            if (culDomainName.Contains("ar"))
            {
                img_Tip_1.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips1_ar");
                img_Tip_2.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips2_ar");
                img_Tip_3.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips3_ar");
                img_Tip_4.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips4_ar");
                img_Tip_5.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips5_ar");
            }
            else if (culDomainName.Contains("zh"))
            {
                img_Tip_1.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips1_ch");
                img_Tip_2.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips2_ch");
                img_Tip_3.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips3_ch");
                img_Tip_4.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips4_ch");
                img_Tip_5.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips5_ch");
            }
            else if (culDomainName.Contains("de"))
            {
                img_Tip_1.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips1_de");
                img_Tip_2.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips2_de");
                img_Tip_3.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips3_de");
                img_Tip_4.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips4_de");
                img_Tip_5.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips5_de");
            }
            else if (culDomainName.Contains("fr"))
            {
                img_Tip_1.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips1_fr");
                img_Tip_2.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips2_fr");
                img_Tip_3.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips3_fr");
                img_Tip_4.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips4_fr");
                img_Tip_5.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips5_fr");
            }
            else if(culDomainName.Contains("jp"))
            {
                img_Tip_1.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips1_jp");
                img_Tip_2.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips2_jp");
                img_Tip_3.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips3_jp");
                img_Tip_4.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips4_jp");
                img_Tip_5.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips5_jp");
            }
            else if (culDomainName.Contains("es"))
            {
                img_Tip_1.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips1_es");
                img_Tip_2.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips2_es");
                img_Tip_3.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips3_es");
                img_Tip_4.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips4_es");
                img_Tip_5.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips5_es");
            }
            else
            {
                img_Tip_1.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips1_en");
                img_Tip_2.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips2_en");
                img_Tip_3.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips3_en");
                img_Tip_4.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips4_en");
                img_Tip_5.Source = LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips5_en");
            }
        }

        /// <summary>
        /// 打开USB调试窗口（win10的用MTP连接的手机）
        /// </summary>
        public void OnOpenUsbMTPCommandMethod()
        {
           ToolsHelperView.OpenTipsWindow(new MTPWindow(),"");
        }

        /// <summary>
        /// Loads the five step images by their base keys, with no language suffix.
        /// </summary>
        private void SetDeviceTypeImg()
        {
            img_Tip_1.Source =  LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips1");            
            img_Tip_2.Source =  LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips2");            
            img_Tip_3.Source =  LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips3");            
            img_Tip_4.Source =  LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips4");            
            img_Tip_5.Source =  LanguageResManager.GetImageSourceValue("OpenUsbDebug_Tips5");            
        }

        /// <summary>
        /// The resource string is used as a format pattern, with any {0} placeholder filled in. It
        /// receives the culture domain name when that name contains "jp", and "com" otherwise. The
        /// page is opened only when the formatted result is non-empty.
        /// </summary>
        private void startoverBtn_Click(object sender, RoutedEventArgs e)
        {
            string pageUrl = LanguageResManager.GetResourceValue("anyTrans_open_usb");
            string cul = LanguageResManager.GetCultureDomainName();
            if (cul.Contains("jp"))
            {
                pageUrl = string.Format(pageUrl, cul);
            }
            else
            {
                pageUrl = string.Format(pageUrl, "com");
            }


            if (!string.IsNullOrEmpty(pageUrl))
            {
                ToolsHelperView.OpenWebPage(pageUrl);
            }

        }
    }
}
