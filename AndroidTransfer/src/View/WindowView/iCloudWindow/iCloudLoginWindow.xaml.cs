/*
 * iCloud login window with two sliding panels: an account and password panel driven by
 * iCloudLoginWindowViewModel, and a panel of six boxes for a verification code. On load it
 * registers itself with the view model and moves the code panel off to the right. It slides
 * straight to the code panel when built for a second-step login. The digit boxes work together
 * through KeyDown, which records the prior text, and TextChanged, which accepts one digit or
 * restores that text. Code resend requests run on a background task through SendCodeEvent, and a
 * spinner shows until SetErrorTips reports the result.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using AndroidTransfer.ViewModel.WindowViewModel.iCloudWindow;

namespace AndroidTransfer.View.WindowView.iCloudWindow
{
    /// <summary> 
    /// iCloudLoginWindow.xaml
    /// </summary>
    public partial class iCloudLoginWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        /// <summary>
        /// Raised from Button_Click with the six joined digits once every box holds one.
        /// </summary>
        public event Action<string> InputCodeFinishEvent;
        public string securityCode = "";//自定义验证码，双重验证码时使用
        private bool isSecondLogin = false;
        private bool isLoginBackup = false;
        private bool isInputCodePanelOpened = false;
        /// <summary>
        /// A type of 1 marks the backup login, which hides the send-by-message row on load.
        /// </summary>
        public iCloudLoginWindow(int type)
        {
            InitializeComponent();
            this.isLoginBackup = type == 1;
        }
        /// <summary>
        /// A true value opens the code panel on load, and Button_Click and the cancel button close
        /// the whole window instead of returning to the password panel.
        /// </summary>
        public iCloudLoginWindow(bool isCode)
        {
            InitializeComponent();
            this.isSecondLogin = isCode;
        }
        /// <summary>
        /// 登录界面的取消按钮绑定的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The view model's CancleOperation decides whether the window stays open; only a false
            // result closes it here.
            iCloudLoginWindowViewModel viewModel = this.DataContext as iCloudLoginWindowViewModel;
            if (viewModel != null)
            {
                if (!viewModel.CancleOperation())
                {
                    this.Close();
                }
            }

            //弹出二级验证窗口取消，直接关闭
            if (isSecondLogin)
            {
                this.Close();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            iCloudLoginWindowViewModel viewModel = this.DataContext as iCloudLoginWindowViewModel;
            if (viewModel != null)
            {
                //为避免 Closing 之后 再界面通知viewwmodel 造成viewmodel 处理比较混乱
                viewModel.isCanceled = false;
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.isLoginBackup || this.isSecondLogin)//备份界面或二次验证
            {
                this.P_Line1.Visibility = Visibility.Collapsed;
                this.P_ByMessaage.Visibility = Visibility.Collapsed;
            }
            iCloudLoginWindowViewModel viewModel = this.DataContext as iCloudLoginWindowViewModel;
            if (viewModel != null)
            {
                viewModel.icloudLoginWindow = this;
            }
            // Moves the code panel right by its own width so it starts out of view and
            // SwitchToInputCode can slide it in.
            this.P_InputCodePanel_TT.X = this.P_InputCodePanel.ActualWidth;
            if (this.isSecondLogin)
            {
                this.SwitchToInputCode(true);
            }
        }

        private void P_Password_GotFocus(object sender, RoutedEventArgs e)
        {
            this.P_PasswordTip.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The placeholder shows only when the box is empty and has lost focus.
        /// </summary>
        private void P_Password_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.P_Password.Password))
            {
                this.P_PasswordTip.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.P_PasswordTip.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property, so the value is pushed into the view
        /// model on every change instead of through a binding.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            iCloudLoginWindowViewModel viewModel = this.DataContext as iCloudLoginWindowViewModel;
            if (viewModel != null)
            {
                viewModel.Password = this.P_Password.Password;
            }
        }
        /// <summary>
        /// An empty code shows nothing. "423" shows the too-many-attempts text; "400" and every
        /// other code show the wrong-code text.
        /// </summary>
        public void LoginFailedTips(string loginErrorCode)
        {
            if (!string.IsNullOrEmpty(loginErrorCode))
            {
                string key = "";
                if (loginErrorCode == "400")
                {
                    key = "iCloudLogin_View_codeTips3";//验证码错误提示语
                }
                else if (loginErrorCode == "423")
                {
                    key = "iCloudLogin_View_Input_Toomany_ErrorCode";//错误次数过多提示语
                }
                else
                {
                    key = "iCloudLogin_View_codeTips3";
                }
                this.SetErrorTips(key, true);
            }
        }
        /// <summary>
        /// Handlers get 1 from the resend button or 2 from the send-by-message button, and return a
        /// status that the callers compare with 200, 202 and 423.
        /// </summary>
        public event Func<int, int> SendCodeEvent;
        /// <summary>
        /// Runs on the main thread, so background callers can use it. Opening clears all six boxes
        /// and focuses the first. Both directions slide the login panel and code panel by the login
        /// panel's width over 0.2 seconds.
        /// </summary>
        public void SwitchToInputCode(bool isOpen)
        {
            Utilities.FunctionInvoke.InvokeByMainThread(() => {
                if (isOpen)
                {
                    this.TextFirst1.Text = "";
                    this.TextFirst2.Text = "";
                    this.TextFirst3.Text = "";
                    this.TextFirst4.Text = "";
                    this.TextFirst5.Text = "";
                    this.TextFirst6.Text = "";

                    this.P_InputCodePanel.Visibility = Visibility.Visible; //是否显示 收集二级验证码面板
                    this.TextFirst1.Focus();
                }

                this.isInputCodePanelOpened = isOpen;
                this.AnimationPanel(this.P_LoginPanel_TT, isOpen ? -this.P_LoginPanel.ActualWidth : 0, 0.2);
                this.AnimationPanel(this.P_InputCodePanel_TT, isOpen ? 0 : this.P_LoginPanel.ActualWidth, 0.2);
            });
        }
        /// <summary>
        /// Only To is set, so each animation starts from the transform's current X and a reversed
        /// slide continues smoothly from mid-flight.
        /// </summary>
        private void AnimationPanel(TranslateTransform translate, double to, double time)
        {
            DoubleAnimation translateAnimation = new DoubleAnimation();
            translateAnimation.To = to;
            translateAnimation.Duration = TimeSpan.FromSeconds(time);
            translate.BeginAnimation(TranslateTransform.XProperty, translateAnimation);
        }

        /// <summary>
        /// Example: a box holds "" and the user types "a", so the text becomes "a", fails the
        /// single-digit pattern and is reset to the "" saved by KeyDown. Typing "7" instead passes
        /// and moves focus to the next box unless this is the last box, whose tag is "1".
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            string newWord = textBox.Text;
            // Empty text comes from KeyDown clearing a box or from SwitchToInputCode, and it must
            // not be reverted or treated as input.
            if (string.IsNullOrEmpty(newWord))
            {//内容为空不做任何处理
                return;
            }
            if (this.ErrorText.Visibility == Visibility.Visible)
            {
                this.ErrorText.Visibility = Visibility.Hidden;
            }
            Regex regex = new Regex("^[0-9]{1}$");
            if (!regex.IsMatch(newWord))
            {//不符合格式要求还原原来内容
                textBox.Text = this.oldText;
            }
            else
            {//符合格式要求输入焦点移动到下一个输入框
                if (textBox.Tag == null || textBox.Tag.ToString() != "1")//enter用于确认，不需要在移动焦点
                {
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }
        /// <summary>
        /// Text of the box before the current key press, saved by TextBox_KeyDown and restored by
        /// TextBox_TextChanged when the new text is not a single digit.
        /// </summary>
        private string oldText;
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            oldText = textBox.Text;
            if (e.Key == Key.Back)
            {//控制退格以及左右移动光标
                // An empty box moves back to the previous box unless it is the first box, whose
                // tag is "0"; a filled box is only cleared, so each Backspace removes one digit.
                if (string.IsNullOrEmpty(oldText))
                {
                    if (textBox.Tag == null || textBox.Tag.ToString() != "0") //退格到第一个框不移动焦点
                    {
                        textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    }
                }
                else
                {//有输入值并点退格，把值清空
                    textBox.Text = "";
                }
            }
            else if (e.Key == Key.Left)
            {
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
            else if (e.Key == Key.Right)
            {
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            else if (e.Key == Key.Return)
            {//回车触发确认验证码
                // Enter on a filled last box submits the code; on a filled earlier box it moves to
                // the next box; on an empty box it does nothing.
                if (!string.IsNullOrEmpty(oldText))
                {
                    if (textBox.Tag?.ToString() == "1")
                    {
                        Button_Click(null, null);
                    }
                    else
                    {
                        textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                    }
                }
            }
            else
            {//只有数字后面继续输入直接赋值
                // Clearing a filled box before the new character lands makes typing overwrite the
                // digit. Example: a box holds "3" and the user types "5", so the box is cleared,
                // then becomes "5" and focus moves on.
                if (!string.IsNullOrEmpty(oldText))
                {

                    textBox.Text = "";
                }

            }
        }
        /// <summary>
        /// Marks the query handled and leaves CanExecute at its default false, so the command bound
        /// in XAML is reported as unavailable.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {//客户自己输入验证码确认button
            // Reads the boxes in order and stops at the first empty one. The code is submitted
            // only when all six hold a digit; for example "1","2","","4","5","6" gives the
            // code-incomplete tip.
            StringBuilder securityCodeSB = new StringBuilder();
            bool IsReadySubmit = false;
            if (!string.IsNullOrEmpty(this.TextFirst1.Text))
            {
                IsReadySubmit = true;
                securityCodeSB.Append(this.TextFirst1.Text);
            }
            else
            {
                IsReadySubmit = false;
            }
            if (IsReadySubmit)
            {
                if (!string.IsNullOrEmpty(this.TextFirst2.Text))
                {
                    securityCodeSB.Append(this.TextFirst2.Text);
                }
                else
                {
                    IsReadySubmit = false;
                }
            }
            if (IsReadySubmit)
            {
                if (!string.IsNullOrEmpty(this.TextFirst3.Text))
                {
                    securityCodeSB.Append(this.TextFirst3.Text);
                }
                else
                {
                    IsReadySubmit = false;
                }
            }
            if (IsReadySubmit)
            {
                if (!string.IsNullOrEmpty(this.TextFirst4.Text))
                {
                    securityCodeSB.Append(this.TextFirst4.Text);
                }
                else
                {
                    IsReadySubmit = false;
                }
            }
            if (IsReadySubmit)
            {
                if (!string.IsNullOrEmpty(this.TextFirst5.Text))
                {
                    securityCodeSB.Append(this.TextFirst5.Text);
                }
                else
                {
                    IsReadySubmit = false;
                }
            }
            if (IsReadySubmit)
            {
                if (!string.IsNullOrEmpty(this.TextFirst6.Text))
                {
                    securityCodeSB.Append(this.TextFirst6.Text);
                }
                else
                {
                    IsReadySubmit = false;
                }
            }
            if (IsReadySubmit)
            {
                securityCode = securityCodeSB.ToString();
                // For a second-step login the window closes; it still slides back and raises
                // InputCodeFinishEvent, so the caller receives the code either way.
                if (this.isSecondLogin)
                {
                    this.Close();
                }
                this.SwitchToInputCode(false);
                this.InputCodeFinishEvent?.Invoke(securityCode);
            }
            else
            {
                this.SetErrorTips("iCloudLogin_View_codeTips1", true);
            }
        }
        /// <summary>
        /// Dispatcher.Invoke makes this usable from the background send tasks and blocks them until
        /// the UI is updated. It always stops the spinner. An empty key keeps the current text but
        /// still sets the colour: red for errors, the theme brush otherwise.
        /// </summary>
        private void SetErrorTips(string tipsKey, bool isError)
        {
            if (App.Current != null)
            {
                App.Current.Dispatcher.Invoke(() =>
                {
                    this.WaitAnimationStop();
                    if (!string.IsNullOrEmpty(tipsKey))
                    {
                        this.ErrorText.Text = Utilities.LanguageResManager.GetResourceValue(tipsKey);
                        this.ErrorText.Visibility = Visibility.Visible;
                    }
                    if (isError)
                    {
                        this.ErrorText.Foreground = (Brush)new BrushConverter().ConvertFromString("#D72F2F");
                    }
                    else
                    {
                        this.ErrorText.Foreground = Utilities.LanguageResManager.GetBrushValue("ExploreBtnNormalBrush");
                    }
                });
            }
        }
        /// <summary>
        /// Replaces the "not received" link with the resend options and returns focus to the first
        /// digit box.
        /// </summary>
        private void FontButtonControl_Click(object sender, RoutedEventArgs e)
        {
            this.ButtonNotReceived.Visibility = Visibility.Collapsed;
            this.ResendPanel.Visibility = Visibility.Visible;
            this.TextFirst1.Focus();
        }
        /// <summary>
        /// Shared by both send handlers: the first click raises it to 1 and proceeds, further
        /// clicks return early, and the background task resets it to 0 when the request ends, so
        /// only one request runs at a time.
        /// </summary>
        private int clickCount = 0;
        //loadingStoryBoard控制旋转线程
        Storyboard loadingStoryBoard;
        private void SendCodeByMessage_Click(object sender, RoutedEventArgs e)
        {
            if (++clickCount > 1) return;

            WaitAnimationStart();
            Utilities.FunctionInvoke.InvokeByTaskFactory(() =>
            {
                if (this.SendCodeEvent != null)
                {
                    int status = this.SendCodeEvent.Invoke(2);
                    string tipsKey = "iCloudLogin_View_SendCode_Fail";
                    bool isError = true;
                    // 200 means the message was sent; 423 shows a prompt to enter a new code,
                    // still in error colour; any other status shows the send-failed text.
                    if (status == 200)
                    {
                        Utilities.FunctionInvoke.InvokeByMainThread(() =>
                        {
                            this.TextFirst1.Focus();
                        });
                        isError = false;
                        tipsKey = "iCloudLogin_View_SendCode_Success";
                    }
                    else if (status == 423)
                    {
                        tipsKey = "iCloudLogin_View_Input_NewCode";
                    }
                    this.SetErrorTips(tipsKey, isError);
                }
                else
                {
                    // With no handler attached, the spinner only needs stopping, because
                    // SetErrorTips is not called.
                    Utilities.FunctionInvoke.InvokeByMainThread(() =>
                    {
                        this.WaitAnimationStop();
                    });
                }
                clickCount = 0;
            }, 0);
        }
        private void RecendCode_Click(object sender, RoutedEventArgs e)
        {
            if (++clickCount > 1) return;

            WaitAnimationStart();
            Utilities.FunctionInvoke.InvokeByTaskFactory(() =>
            {
                if (this.SendCodeEvent != null)
                {
                    int status = this.SendCodeEvent.Invoke(1);
                    string tipsKey = "iCloudLogin_View_SendCode_Fail";
                    bool isError = true;
                    // For this request only 202 counts as success; every other status shows the
                    // send-failed text.
                    if (status == 202)
                    {
                        Utilities.FunctionInvoke.InvokeByMainThread(() =>
                        {
                            this.TextFirst1.Focus();
                        });
                        isError = false;
                        tipsKey = "iCloudLogin_View_SendCode_Success";
                    }
                    this.SetErrorTips(tipsKey, isError);
                }
                else
                {
                    Utilities.FunctionInvoke.InvokeByMainThread(() =>
                    {
                        this.WaitAnimationStop();
                    });
                }
                clickCount = 0;
            }, 0);
        }

        /// <summary>
        /// Domains containing "jp" fill the help template with "jp", and all others use "com".
        /// French domains then replace the whole link with a separate resource.
        /// </summary>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            string domainName = Utilities.LanguageResManager.GetCultureDomainName();
            string country = "com";
            if (domainName.Contains("jp"))
            {
                country = "jp";
            }
            string helpUrl = String.Format(Utilities.LanguageResManager.GetResourceValue("iCloudGetDoubleVerificationCodeHelp"), country);
            if (domainName.Contains("fr"))//法语请求单独的帮助链接
            {
                helpUrl = Utilities.LanguageResManager.GetResourceValue("iCloudGetDoubleVerificationCodeHelp_fr");
            }
            Utilities.ToolsHelperView.OpenWebPage(helpUrl);
            this.TextFirst1.Focus();
        }
        /// <summary>
        /// Disables confirm and hides the error while a request runs. The property path expects
        /// LoadingImage to have a transform with an Angle property, such as RotateTransform, and
        /// the default duration gives one turn per second, repeated forever. Beginning with
        /// isControllable true lets WaitAnimationStop stop it later.
        /// </summary>
        private void WaitAnimationStart()
        {
            this.ConfirmButton.IsEnabled = false;
            this.LoadingImage.Visibility = Visibility.Visible;
            this.ErrorText.Visibility = Visibility.Hidden;
            DoubleAnimation animation1 = new DoubleAnimation();
            animation1.From = 0.0;
            animation1.To = 360.0;
            Storyboard.SetTarget(animation1, this.LoadingImage);
            Storyboard.SetTargetProperty(animation1, new PropertyPath("RenderTransform.Angle"));
            loadingStoryBoard = new Storyboard();
            loadingStoryBoard.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            loadingStoryBoard.Children.Add(animation1);
            loadingStoryBoard.Begin(this.LoadingImage, true);
        }
        /// <summary>
        /// Clearing the storyboard reference makes a second call harmless, which matters because
        /// SetErrorTips calls this on every tip.
        /// </summary>
        private void WaitAnimationStop()
        {
            this.ConfirmButton.IsEnabled = true;
            this.LoadingImage.Visibility = Visibility.Collapsed;
            if (loadingStoryBoard != null)
            {
                loadingStoryBoard.Stop(this.LoadingImage);
                loadingStoryBoard = null;
            }
        }

        /// <summary>
        /// Enter in the password box starts the same login as the view model's login command.
        /// </summary>
        private void P_Password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                iCloudLoginWindowViewModel viewModel = this.DataContext as iCloudLoginWindowViewModel;
                if (viewModel != null)
                {
                    viewModel.LoginiCloud();
                }
            }
        }

        /// <summary>
        /// Dragging starts only when the press lands on a bare Grid or Border, so buttons and text
        /// boxes keep their own mouse handling.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource is Grid|| e.OriginalSource is Border)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            }
        }
    }
}
