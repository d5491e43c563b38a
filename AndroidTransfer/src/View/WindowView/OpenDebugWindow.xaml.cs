/*
 * Shows a window of step-by-step instructions for turning on debugging on a phone. Each device
 * type has six images with captions, laid out on a two-page panel that slides sideways by 720
 * pixels. On load, CreateDeviceTipsList builds one DebugTipsModel per device type and shows the
 * first; SetPanelContent fills the steps from LanguageResManager resources. Checking a device
 * radio button picks the model whose DeviceType equals the button's Tag, refills the panel and
 * slides a SelectFlag marker under that button. The slider buttons animate the panel, and
 * Animation_Completed writes the resulting page back into the model. Closing through IKnowButton
 * or the close button leaves the choice in isContinue for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using CloudModernUI.Windows.Controls;
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// OpenDebugWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OpenDebugWindow : ModernWindow
    {
        /// <summary>
        /// Set to true only by IKnowButton_Click and to false by CloseConfirmWindow_Click; if the
        /// window closes any other way it keeps its last value, which starts as false.
        /// </summary>
        public bool isContinue;
        /// <summary>
        /// True from a slider click until Animation_Completed runs, so clicks during the 0.3 s
        /// slide are ignored.
        /// </summary>
        private bool isMoving = false;
        /// <summary>
        /// Model whose steps are on screen; becomes null when a checked radio button's Tag matches
        /// no DeviceType, and SetPanelContent and MovePanel then do nothing, leaving the previous
        /// contents visible.
        /// </summary>
        private DebugTipsModel selectTipsModel;
        /// <summary>
        /// Last checked device radio button; the marker returns under it on mouse leave. It is null
        /// until the first Checked event, so DeviceType_MouseLeave does nothing before then.
        /// </summary>
        private RadioButton selectRadioButton;
        List<DebugTipsModel> tipsDeviceList = new List<DebugTipsModel>();


        public OpenDebugWindow()
        {
            InitializeComponent();
        }

        public OpenDebugWindow(string deviceName)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the list, which also fills the step panel, before composing the title; both need
        /// the named XAML controls, which exist once the window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CreateDeviceTipsList();
            SetTitle();
        }

        /// <summary>
        /// The title resource carries an "XXXX" placeholder; the text is split around it and the
        /// OpenDebugging_top1 resource is put in its place, as three runs of the same brush at size
        /// 14. For example, "Turn on XXXX now" becomes "Turn on ", the inserted text, then " now".
        /// Without the placeholder, DebugTitleContent keeps its XAML content; only the first two
        /// pieces of the split are used.
        /// </summary>
        private void SetTitle()
        {
            string titleText = LanguageResManager.GetResourceValue("OpenDebugging_top");
            if (titleText.Contains("XXXX"))
            {
                string[] temp = titleText.Split(new string[] { "XXXX" }, StringSplitOptions.None);
                TextBlock tb = new TextBlock();
                tb.TextAlignment = TextAlignment.Center;
                tb.TextWrapping = TextWrapping.Wrap;
                Run run = new Run();
                run.Text = temp[0];
                run.Foreground = LanguageResManager.GetBrushValue("RoutineFontColor");
                run.FontSize = 14;
                tb.Inlines.Add(run);
                run = new Run();
                run.Text = LanguageResManager.GetResourceValue("OpenDebugging_top1");
                run.Foreground = LanguageResManager.GetBrushValue("RoutineFontColor");
                run.FontSize = 14;
                tb.Inlines.Add(run);
                run = new Run();
                run.Text = temp[1];
                run.Foreground = LanguageResManager.GetBrushValue("RoutineFontColor");
                run.FontSize = 14;
                tb.Inlines.Add(run);

                DebugTitleContent.Content = tb;
            }
        }

        #region common method

        /// <summary>
        /// Moves focus to the next element before opening the page, so the button does not keep
        /// keyboard focus. The URL resource is a format string whose {0} receives the site domain.
        /// </summary>
        private void OnOpenDebugWebCommand(FontButtonControl fontButton)
        {
            TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
            fontButton.MoveFocus(request);

            string url = LanguageResManager.GetResourceValue("anyTrans_open_usb");
            string domain = LanguageResManager.GetCultureDomainName();
            // Any culture domain containing "jp" maps to "jp"; every other domain maps to "com".
            // For example, "jp" gives "jp" and "de" gives "com".
            if (domain.Contains("jp"))
            {
                domain = "jp";
            }
            else
            {
                domain = "com";
            }
            url = string.Format(url, domain);

            // An empty URL resource is still empty after formatting, and then no page is opened.
            if (!string.IsNullOrEmpty(url))
            {
                ToolsHelperView.OpenWebPage(url);
            }
        }

        /// <summary>
        /// Lets the user drag the window from any point while the left button is held; DragMove
        /// returns when the button is released.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Ties the window height to the content panel, so the window grows or shrinks with its
        /// content.
        /// </summary>
        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Height = e.NewSize.Height;
        }

        private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e)
        {
            isContinue = false;
            this.Close();
        }

        /// <summary>
        /// Uses the same URL resource as OnOpenDebugWebCommand but does not move focus. When the
        /// culture domain contains "jp", the whole domain string is put into the URL, not just
        /// "jp".
        /// </summary>
        private void startoverBtn_Click(object sender, RoutedEventArgs e)
        {
            string url = LanguageResManager.GetResourceValue("anyTrans_open_usb");
            string domain = LanguageResManager.GetCultureDomainName();
            if (domain.Contains("jp"))
            {
                url = string.Format(url, domain);
            }
            else
            {
                url = string.Format(url, "com");
            }

            if (!string.IsNullOrEmpty(url))
            {
                ToolsHelperView.OpenWebPage(url);
            }
        }

        private void IKnowButton_Click(object sender, RoutedEventArgs e)
        {
            isContinue = true;
            this.Close();
        }

        #endregion
        #region 

        /// <summary>
        /// Builds the three models with DeviceType 1, 2 and 3; the device radio buttons' Tag values
        /// must equal these numbers for DebugWindowDevice_Checked to find them. Each model stores
        /// resource keys only, and they are looked up when SetPanelContent runs.
        /// </summary>
        private void CreateDeviceTipsList()
        {
            DebugTipsModel tipsSanxing = new DebugTipsModel();
            tipsSanxing.DeviceType = 1;
            tipsSanxing.ImageKeyStep1 = "DebugWindowSanXingStep1";
            tipsSanxing.ImageKeyStep2 = "DebugWindowSanXingStep2";
            tipsSanxing.ImageKeyStep3 = "DebugWindowSanXingStep3";
            tipsSanxing.ImageKeyStep4 = "DebugWindowSanXingStep4";
            tipsSanxing.ImageKeyStep5 = "DebugWindowSanXingStep5";
            tipsSanxing.ImageKeyStep6 = "DebugWindowSanXingStep6";
            tipsSanxing.TextKeyStep1 = "DebugWindwoTipsSanXing1";
            tipsSanxing.TextKeyStep2 = "DebugWindwoTipsSanXing2";
            tipsSanxing.TextKeyStep3 = "DebugWindwoTipsSanXing3";
            tipsSanxing.TextKeyStep4 = "DebugWindwoTipsSanXing4";
            tipsSanxing.TextKeyStep5 = "DebugWindwoTipsSanXing5";
            tipsSanxing.TextKeyStep6 = "DebugWindwoTipsSanXing6";
            tipsDeviceList.Add(tipsSanxing);

            DebugTipsModel tipsSony = new DebugTipsModel();
            tipsSony.DeviceType = 2;
            tipsSony.ImageKeyStep1 = "DebugWindowSonyStep1";
            tipsSony.ImageKeyStep2 = "DebugWindowSonyStep2";
            tipsSony.ImageKeyStep3 = "DebugWindowSonyStep3";
            tipsSony.ImageKeyStep4 = "DebugWindowSonyStep4";
            tipsSony.ImageKeyStep5 = "DebugWindowSonyStep5";
            tipsSony.ImageKeyStep6 = "DebugWindowSonyStep6";
            tipsSony.TextKeyStep1 = "DebugWindwoTipsSony1";
            tipsSony.TextKeyStep2 = "DebugWindwoTipsSony2";
            tipsSony.TextKeyStep3 = "DebugWindwoTipsSony3";
            tipsSony.TextKeyStep4 = "DebugWindwoTipsSony4";
            tipsSony.TextKeyStep5 = "DebugWindwoTipsSony5";
            tipsSony.TextKeyStep6 = "DebugWindwoTipsSony6";
            tipsDeviceList.Add(tipsSony);

            DebugTipsModel tipsHuawei = new DebugTipsModel();
            tipsHuawei.DeviceType = 3;
            tipsHuawei.ImageKeyStep1 = "DebugWindowHuaWeiStep1";
            tipsHuawei.ImageKeyStep2 = "DebugWindowHuaWeiStep2";
            tipsHuawei.ImageKeyStep3 = "DebugWindowHuaWeiStep3";
            tipsHuawei.ImageKeyStep4 = "DebugWindowHuaWeiStep4";
            tipsHuawei.ImageKeyStep5 = "DebugWindowHuaWeiStep5";
            tipsHuawei.ImageKeyStep6 = "DebugWindowHuaWeiStep6";
            tipsHuawei.TextKeyStep1 = "DebugWindwoTipsHuaWei1";
            tipsHuawei.TextKeyStep2 = "DebugWindwoTipsHuaWei2";
            tipsHuawei.TextKeyStep3 = "DebugWindwoTipsHuaWei3";
            tipsHuawei.TextKeyStep4 = "DebugWindwoTipsHuaWei4";
            tipsHuawei.TextKeyStep5 = "DebugWindwoTipsHuaWei5";
            tipsHuawei.TextKeyStep6 = "DebugWindwoTipsHuaWei6";
            tipsDeviceList.Add(tipsHuawei);

            // The model with DeviceType 1 stays on display until a radio button's Checked event
            // picks another.
            selectTipsModel = tipsDeviceList[0];
            SetPanelContent();
        }

        /// <summary>
        /// The Tag goes through Convert.ToInt32, so a string "2" or a number 2 both select
        /// DeviceType 2. A Tag that parses to a number with no model gives a null model and leaves
        /// the panel unchanged. If this runs before Window_Loaded, the list is still empty, so the
        /// model is null.
        /// </summary>
        private void DebugWindowDevice_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton selectRadioButton = sender as RadioButton;
            if (selectRadioButton != null)
            {
                this.selectRadioButton = selectRadioButton;
                if (selectRadioButton.Tag != null)
                {
                    int deviceType = Convert.ToInt32(selectRadioButton.Tag);
                    selectTipsModel = tipsDeviceList.FirstOrDefault(p => p.DeviceType == deviceType);
                    SetPanelContent();
                }

                // Skips moving the marker while SelectFlag is not yet assigned, for example during
                // a Checked event raised while the XAML is still being loaded.
                if (SelectFlag != null)
                {
                    SelectFlag.Fill = LanguageResManager.GetBrushValue("DebugWindowFlagBrushPressed");
                    // The button's X position relative to DeviceTypePanel becomes the marker's
                    // left margin; the top margin is kept, so the marker moves only horizontally.
                    Point location = selectRadioButton.TranslatePoint(new Point(0, 0), DeviceTypePanel);
                    Thickness moveTo = new Thickness(location.X, SelectFlag.Margin.Top, 0, 0);
                    MoveSelectFlag(moveTo);
                }
            }
        }

        /// <summary>
        /// Copies the model's six image and text keys into StepImage1-6 and TextStep1-6, then sets
        /// the arrow buttons and page indicators from the page the model remembers.
        /// </summary>
        private void SetPanelContent()
        {
            if (selectTipsModel==null)
            {
                return;
            }

            StepImage1.Source = LanguageResManager.GetImageSourceValue(selectTipsModel.ImageKeyStep1);
            StepImage2.Source = LanguageResManager.GetImageSourceValue(selectTipsModel.ImageKeyStep2);
            StepImage3.Source = LanguageResManager.GetImageSourceValue(selectTipsModel.ImageKeyStep3);
            StepImage4.Source = LanguageResManager.GetImageSourceValue(selectTipsModel.ImageKeyStep4);
            StepImage5.Source = LanguageResManager.GetImageSourceValue(selectTipsModel.ImageKeyStep5);
            StepImage6.Source = LanguageResManager.GetImageSourceValue(selectTipsModel.ImageKeyStep6);

            TextStep1.Text = LanguageResManager.GetResourceValue(selectTipsModel.TextKeyStep1);
            TextStep2.Text = LanguageResManager.GetResourceValue(selectTipsModel.TextKeyStep2);
            TextStep3.Text = LanguageResManager.GetResourceValue(selectTipsModel.TextKeyStep3);
            TextStep4.Text = LanguageResManager.GetResourceValue(selectTipsModel.TextKeyStep4);
            TextStep5.Text = LanguageResManager.GetResourceValue(selectTipsModel.TextKeyStep5);
            TextStep6.Text = LanguageResManager.GetResourceValue(selectTipsModel.TextKeyStep6);

            NextStep.IsEnabled = selectTipsModel.IsRightButtonEnable;
            PreViousStep.IsEnabled = selectTipsModel.IsLeftButtonEnable;

            SelectStep1.IsChecked = selectTipsModel.IsFirstPage;
            SelectStep2.IsChecked = !selectTipsModel.IsFirstPage;

            // A zero-length animation with isSet true snaps the panel to the model's remembered
            // page. For example, a model last left on page two puts the margin at -720 with no
            // visible slide.
            MovePanel(0, true);
        }

        #endregion

        #region animation

        /// <summary>
        /// Move the tips panel
        /// </summary>
        /// <param name="time">The time of the animation completed</param>
        /// <param name="isSet">below Animation_Completed() has confirm the other ,instead here</param>
        private void MovePanel(double time, bool isSet = false)
        {
            // With isSet true the target is the model's current page; with isSet false it is the
            // other page. For example, IsFirstPage true and isSet false targets -720 (slide to
            // page two), while IsFirstPage false and isSet false targets 0.
            if (selectTipsModel == null)
            {
                return;
            }

            ThicknessAnimation thickAnimation = new ThicknessAnimation();
            if (selectTipsModel.IsFirstPage)
            {
                thickAnimation.To = isSet ? new Thickness(0, 0, 0, 0) : new Thickness(-1 * 720, 0, 0, 0);
            }
            else
            {
                thickAnimation.To = isSet ? new Thickness(-1 * 720, 0, 0, 0) : new Thickness(0, 0, 0, 0);
            }
            // HoldEnd keeps the animated margin after completion; that held value is what Margin
            // returns when Animation_Completed reads it.
            thickAnimation.FillBehavior = System.Windows.Media.Animation.FillBehavior.HoldEnd;
            thickAnimation.Duration = TimeSpan.FromSeconds(time);
            // Each call creates a new animation with its own handler, so each MovePanel call leads
            // to one completion callback.
            thickAnimation.Completed += Animation_Completed;

            PanelOpenDebugTips.BeginAnimation(WrapPanel.MarginProperty, thickAnimation);
        }

        /// <summary>
        /// Derives the page from the panel's final left margin: negative means page two, zero means
        /// page one. Setting IsFirstPage updates the model's button flags through its setter, and
        /// they are then copied to the controls. This also runs after the zero-length snap from
        /// SetPanelContent, where it clears isMoving as well.
        /// </summary>
        private void Animation_Completed(object sender, EventArgs e)
        {
            if (selectTipsModel != null)
            {
                if (PanelOpenDebugTips.Margin.Left < 0)
                {
                    selectTipsModel.IsFirstPage = false;
                }
                else
                {
                    selectTipsModel.IsFirstPage = true;
                }
                SelectStep1.IsChecked = selectTipsModel.IsFirstPage;
                SelectStep2.IsChecked = !selectTipsModel.IsFirstPage;
                NextStep.IsEnabled = selectTipsModel.IsRightButtonEnable;
                PreViousStep.IsEnabled = selectTipsModel.IsLeftButtonEnable;
            }

            isMoving = false;
        }

        /// <summary>
        /// Slides the marker over 0.3 s. Starting a new animation on the same property replaces the
        /// running one, which starts from the marker's current animated position, so fast hovering
        /// does not jump.
        /// </summary>
        private void MoveSelectFlag(Thickness moveTo)
        {
            ThicknessAnimation thickAnimation = new ThicknessAnimation(moveTo, TimeSpan.FromSeconds(0.3));
            thickAnimation.FillBehavior = System.Windows.Media.Animation.FillBehavior.HoldEnd;
            SelectFlag.BeginAnimation(FrameworkElement.MarginProperty, thickAnimation);
        }

        #endregion

        #region control normal event

        /// <summary>
        /// Both arrow buttons can share this handler, because the direction comes from the model's
        /// current page, not from which button was clicked.
        /// </summary>
        private void SilderBtn_Click(object sender, RoutedEventArgs e)
        {
            if (isMoving)
            {
                return;
            }
            else
            {
                isMoving = true;
                if (selectTipsModel != null)
                {
                    MovePanel(0.3);
                }
            }
        }

        /// <summary>
        /// Opens a fixed connection FAQ page, switching to the Japanese site when the culture
        /// domain contains "jp".
        /// </summary>
        private void ImageBtnControl_Click(object sender, RoutedEventArgs e)
        {
            string url = @"https://www.vendor.example/faq/device-connection-faqs.htm";
            if (LanguageResManager.GetCultureDomainName().Contains("jp"))
            {
                url = @"https://jp.vendor.example/faq/device-connection-faqs.htm";
            }

            ToolsHelperView.OpenWebPage(url);
        }

        /// <summary>
        /// Switches the marker to the hover brush and slides it under the hovered element. A
        /// RadioButton or Button gives its position; any other sender keeps X at 0, so the marker
        /// moves to the panel's left edge.
        /// </summary>
        private void DeviceType_MouseEnter(object sender, MouseEventArgs e)
        {
            SelectFlag.Fill = LanguageResManager.GetBrushValue("DebugWindowFlagBrushHover");
            Point location = new Point(0, 0);
            if (sender is RadioButton)
            {
                location = (sender as RadioButton).TranslatePoint(new Point(0, 0), DeviceTypePanel);
            }
            else if (sender is Button)
            {
                location = (sender as Button).TranslatePoint(new Point(0, 0), DeviceTypePanel);
            }

            Thickness moveTo = new Thickness(location.X, SelectFlag.Margin.Top, 0, 0);
            MoveSelectFlag(moveTo);
        }

        /// <summary>
        /// Returns the marker under the checked button after a hover. The comparison uses the
        /// marker's current, possibly animated, left margin, so no animation starts when the marker
        /// is already in place.
        /// </summary>
        private void DeviceType_MouseLeave(object sender, MouseEventArgs e)
        {
            if (selectRadioButton != null)
            {
                Point location = selectRadioButton.TranslatePoint(new Point(0, 0), DeviceTypePanel);
                if (location.X != SelectFlag.Margin.Left)
                {
                    Thickness moveTo = new Thickness(location.X, SelectFlag.Margin.Top, 0, 0);
                    MoveSelectFlag(moveTo);
                }
            }
        }

        /// <summary>
        /// Shows the pressed brush while the button is held; DeviceType_PreviewMouseLeftButtonUp
        /// restores the hover brush, and DebugWindowDevice_Checked sets the pressed brush again on
        /// selection.
        /// </summary>
        private void DeviceType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectFlag.Fill = LanguageResManager.GetBrushValue("DebugWindowFlagBrushPressed");
        }

        /// <summary>
        /// Places the marker under the given element with the same position rule as
        /// DeviceType_MouseEnter, but leaves the brush unchanged.
        /// </summary>
        private void IniSelectFlag(object sender)
        {
            Point location = new Point(0, 0);
            if (sender is RadioButton)
            {
                location = (sender as RadioButton).TranslatePoint(new Point(0, 0), DeviceTypePanel);
            }
            else if (sender is Button)
            {
                location = (sender as Button).TranslatePoint(new Point(0, 0), DeviceTypePanel);
            }

            Thickness moveTo = new Thickness(location.X, SelectFlag.Margin.Top, 0, 0);
            MoveSelectFlag(moveTo);
        }

        private void DeviceType_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectFlag.Fill = LanguageResManager.GetBrushValue("DebugWindowFlagBrushHover");
        }

        #endregion
    }

    /// <summary>
    /// Holds, for one device type, the resource keys of the six steps and the state of the two-page
    /// panel. That state persists while the window is open, so switching back to a device restores
    /// its page.
    /// </summary>
    public class DebugTipsModel
    {
        /// <summary>
        /// Stays -1 until CreateDeviceTipsList sets a real type.
        /// </summary>
        private int _deviceType = -1;
        public int DeviceType
        {
            get
            {
                return _deviceType;
            }

            set
            {
                _deviceType = value;
            }
        }

        private bool _isLeftButtonEnable;
        public bool IsLeftButtonEnable
        {
            get
            {
                return _isLeftButtonEnable;
            }

            set
            {
                _isLeftButtonEnable = value;
            }
        }

        /// <summary>
        /// The initial values of the two button flags match the first page (right enabled, left
        /// disabled), because field initializers do not run the IsFirstPage setter.
        /// </summary>
        private bool _isRightButtonEnable = true;
        public bool IsRightButtonEnable
        {
            get
            {
                return _isRightButtonEnable;
            }

            set
            {
                _isRightButtonEnable = value;
            }
        }

        /// <summary>
        /// The setter keeps both button flags paired with the page: true disables left and enables
        /// right, false does the opposite. Setting the button flags directly breaks this pairing
        /// until IsFirstPage is set again.
        /// </summary>
        private bool _isFirstPage = true;
        public bool IsFirstPage
        {
            get
            {
                return _isFirstPage;
            }

            set
            {
                _isFirstPage = value;
                IsLeftButtonEnable = !value;
                IsRightButtonEnable = value;
            }
        }

        /// <summary>
        /// Image keys are looked up with GetImageSourceValue and text keys with GetResourceValue;
        /// step N feeds StepImageN and TextStepN.
        /// </summary>
        private string _imageKeyStep1;
        public string ImageKeyStep1
        {
            get
            {
                return _imageKeyStep1;
            }

            set
            {
                _imageKeyStep1 = value;
            }
        }

        private string _imageKeyStep2;
        public string ImageKeyStep2
        {
            get
            {
                return _imageKeyStep2;
            }

            set
            {
                _imageKeyStep2 = value;
            }
        }

        private string _imageKeyStep3;
        public string ImageKeyStep3
        {
            get
            {
                return _imageKeyStep3;
            }

            set
            {
                _imageKeyStep3 = value;
            }
        }

        private string _imageKeyStep4;
        public string ImageKeyStep4
        {
            get
            {
                return _imageKeyStep4;
            }

            set
            {
                _imageKeyStep4 = value;
            }
        }

        private string _imageKeyStep5;
        public string ImageKeyStep5
        {
            get
            {
                return _imageKeyStep5;
            }

            set
            {
                _imageKeyStep5 = value;
            }
        }

        private string _imageKeyStep6;
        public string ImageKeyStep6
        {
            get
            {
                return _imageKeyStep6;
            }

            set
            {
                _imageKeyStep6 = value;
            }
        }

        private string _textKeyStep1;
        public string TextKeyStep1
        {
            get
            {
                return _textKeyStep1;
            }

            set
            {
                _textKeyStep1 = value;
            }
        }

        private string _textKeyStep2;
        public string TextKeyStep2
        {
            get
            {
                return _textKeyStep2;
            }

            set
            {
                _textKeyStep2 = value;
            }
        }

        private string _textKeyStep3;
        public string TextKeyStep3
        {
            get
            {
                return _textKeyStep3;
            }

            set
            {
                _textKeyStep3 = value;
            }
        }

        private string _textKeyStep4;
        public string TextKeyStep4
        {
            get
            {
                return _textKeyStep4;
            }

            set
            {
                _textKeyStep4 = value;
            }
        }

        private string _textKeyStep5;
        public string TextKeyStep5
        {
            get
            {
                return _textKeyStep5;
            }

            set
            {
                _textKeyStep5 = value;
            }
        }

        private string _textKeyStep6;
        public string TextKeyStep6
        {
            get
            {
                return _textKeyStep6;
            }

            set
            {
                _textKeyStep6 = value;
            }
        }
    }
}
