/*
 * Shows a three-step picture guide for turning on MTP mode and records whether the user agreed.
 * When the window loads, it picks one set of three step images by matching substrings of the
 * current culture name, falling back to English. The yes button is the only path that sets
 * IsResult to true; close and cancel set it to false, and all three then close the window. When
 * the content panel changes size, the window height is recalculated to include the header, and a
 * CommonLayeredWindow owner is told the new size.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.View.ViewControl.AndroidControl
{
    /// <summary>
    /// MTPWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MTPWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        DropShadowEffect shadowEffect;
        /// <summary>
        /// Starts false, so closing the window by any means other than the yes button leaves the
        /// result false.
        /// </summary>
        bool _isResult = false;


        /// <summary>
        /// Read by the opener after the window has closed to learn the user's choice.
        /// </summary>
        public bool IsResult
        {
            get
            {
                return _isResult;
            }
            set
            {
                _isResult = value;
            }
        }

        public MTPWindow()
        {
            InitializeComponent();
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded instead of in the constructor, so the named image controls and the
            // current culture are both available when the images are set.
            SetTipsImage();
        }
        /// <summary>
        /// 根据语言文化设置不同语言图片
        /// </summary>
        private void SetTipsImage()
        {
            // The checks use Contains and run in order, so the first match wins: a name containing
            // "ar" gets the _ar images even if it also contains a later code. Resource suffixes do
            // not always match the culture code: "zh" maps to _ch and "es" maps to _sp. Any name
            // matching none of the checks gets the _en set.
            string strCulture = Utilities.LanguageResManager.GetCultureDomainName();
            if (strCulture.Contains("ar"))
            {
                step1.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage1_ar");
                step2.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage2_ar");
                step3.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage3_ar");
            }
            else if (strCulture.Contains("zh"))
            {
                step1.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage1_ch");
                step2.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage2_ch");
                step3.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage3_ch");
            }
            else if (strCulture.Contains("de"))
            {
                step1.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage1_de");
                step2.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage2_de");
                step3.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage3_de");
            }
            else if (strCulture.Contains("fr"))
            {
                step1.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage1_fr");
                step2.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage2_fr");
                step3.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage3_fr");
            }
            else if (strCulture.Contains("jp"))
            {
                step1.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage1_jp");
                step2.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage2_jp");
                step3.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage3_jp");
            }
            else if (strCulture.Contains("es"))
            {
                step1.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage1_sp");
                step2.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage2_sp");
                step3.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage3_sp");
            }
            else
            {
                step1.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage1_en");
                step2.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage2_en");
                step3.Source = LanguageResManager.GetImageSourceValue("OpenMTPModelImage3_en");
            }
        }

        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            // Closing from the title bar button counts as declining, the same as cancel.
            this.IsResult = false;
            this.Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // Setting the flag before Close ensures the opener sees true as soon as the window has
            // closed.
            this.IsResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.IsResult = false;
            this.Close();
        }
        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           
            // Only the height follows the content; the width is left as it is. For example, a
            // content height of 300, a header ActualHeight of 40 and header margins of 10 and 5
            // give a window height of 355.
            this.Height = e.NewSize.Height + this.HeadPanel.ActualHeight + this.HeadPanel.Margin.Top + this.HeadPanel.Margin.Bottom;
            // Only a CommonLayeredWindow owner is told the new width and height, so other owners
            // are not updated.
            if(this.Owner is View.WindowView.CommonLayeredWindow)
            {
               (this.Owner as View.WindowView.CommonLayeredWindow).UpdateWindowSize(this.Width, this.Height);
            }
        }
    }
}
