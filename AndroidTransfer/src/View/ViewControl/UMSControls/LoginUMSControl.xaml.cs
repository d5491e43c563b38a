/*
 * Drives a login dialog that switches between sign-in, sign-up, third-party sign-up and
 * password-reset panels by toggling their visibility, recording each view change with
 * UMSReportUseRecordManager. Form values and error text live on the UMSViewModel found in
 * DataContext; handlers here clear or reset them and set hint text on input boxes through their
 * Tag. The policy line is built from a localized sentence split into text runs and link buttons,
 * and is rebuilt whenever the language-change notification fires. The password-reset request runs
 * on a worker thread, and every UI change it makes goes through helpers that post back to the main
 * thread.
 */
using AndroidTransfer.ViewModel.calriVioUMSViewModel;
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using CloudManagerment;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace AndroidTransfer.View.ViewControl.UMSControls
{
    /// <summary>
    /// LoginUMSControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoginUMSControl : UserControl
    {
        /// <summary>
        /// Window model handed in by the caller; ActiveWindow and Close act on the host window
        /// through it.
        /// </summary>
        private ChildWindowModel _childWindowModel = null;

        /// <summary>
        /// Set while a password-reset request is in progress, so further clicks on the send button
        /// return at once until the worker thread clears it.
        /// </summary>
        private bool _isSendEmail = false;

        /// <summary>
        /// Subscribes to the shared language notification so the policy text can be rebuilt in the
        /// new language.
        /// </summary>
        public LoginUMSControl(ChildWindowModel windowModel)
        {
            _childWindowModel = windowModel;
            InitializeComponent();
            RadioNotification.getInstence().UpdateLanguageEvent += LoginUMSControl_UpdateLanguageEvent;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitPolicyTextBlock();
        }

        /// <summary>
        /// Guards InitPolicyTextBlock so that a second Loaded event does not append the policy
        /// inlines again; only a language change resets it.
        /// </summary>
        bool IsFirstLoad = true;

        /// <summary>
        /// Clears the old inlines before rebuilding; without the Clear the text in the new language
        /// would be appended after the old one.
        /// </summary>
        private void LoginUMSControl_UpdateLanguageEvent()
        {
            IsFirstLoad = true;
            PolicyTB.Inlines.Clear();
            InitPolicyTextBlock();
        }

        /// <summary>
        /// Builds the policy sentence as text runs with two link buttons between them, tagged 1 and
        /// 2 so FailedBtn_Click knows which page to open.
        /// </summary>
        private void InitPolicyTextBlock()
        {
            if (IsFirstLoad == true)
            {
                IsFirstLoad = false;
                string policyText = LanguageResManager.GetResourceValue("UMS_CreateNew_PolicyDescription");
                // The localized sentence uses "XXXX" as its split marker; empty pieces are
                // dropped, which changes the piece count.
                string[] txtList1 = policyText.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);

                // Exactly four pieces are required; any other count leaves the policy line empty
                // and still marks it as loaded.
                if (txtList1 != null && txtList1.Length == 4)
                {
                    Run run1 = new Run(txtList1[0]);
                    PolicyTB.Inlines.Add(run1);

                    FontButtonControl btn1 = UITools.CreateReviewBtn("ClickHereStyle");
                    btn1.ButtonText = LanguageResManager.GetResourceValue("UMS_CreateNew_PolicyDescription_Run1");
                    // The negative bottom margin lowers the button so it lines up with the
                    // surrounding text runs.
                    btn1.Margin = new Thickness(0, 0, 0, -4);
                    btn1.Tag = 1;
                    btn1.Click += FailedBtn_Click;
                    PolicyTB.Inlines.Add(btn1);

                    Run run3 = new Run(txtList1[2]);
                    PolicyTB.Inlines.Add(run3);

                    FontButtonControl btn2 = UITools.CreateReviewBtn("ClickHereStyle");
                    btn2.ButtonText = LanguageResManager.GetResourceValue("UMS_CreateNew_PolicyDescription_Run2");
                    btn2.Margin = new Thickness(0, 0, 0, -4);
                    btn2.Tag = 2;
                    btn2.Click += FailedBtn_Click;
                    PolicyTB.Inlines.Add(btn2);

                    Run run5 = new Run(txtList1[3]);
                    PolicyTB.Inlines.Add(run5);
                }
            }
        }

        /// <summary>
        /// Picks the page to open from the sender's Tag as text: "1" and "2" open fixed pages, "3"
        /// looks up a localized address, and any other tag does nothing.
        /// </summary>
        private void FailedBtn_Click(object sender, RoutedEventArgs e)
        {
            FontButtonControl btn = sender as FontButtonControl;
            if (btn != null)
            {
                string tag = btn.Tag.ToString();
                if (tag == "1")
                {
                    //Terms of Use
                    ToolsHelperView.OpenWebPage("https://www.vendor.example/company/terms-of-use.htm");
                }
                else if (tag == "2")
                {
                    //Privacy Policy
                    ToolsHelperView.OpenWebPage("https://www.vendor.example/company/privacy-policy.htm");
                }
                else if (tag == "3")
                {
                    //Cookies Policy
                    ToolsHelperView.OpenWebPage(this.GetFailedUrl("CookiesPolicy_Url_"));
                }
            }
        }

        /// <summary>
        /// Appends a culture suffix to the given resource key and returns that resource's value.
        /// For example, with culture "fr", "CookiesPolicy_Url_" becomes "CookiesPolicy_Url_fr";
        /// "es" and any culture not listed use the "en" suffix.
        /// </summary>
        private string GetFailedUrl(string tagStr)
        {
            string tag = "";
            switch (LanguageResManager.GetCultureDomainName())
            {
                case "jp":
                    tag = tagStr + "jp";
                    break;
                case "fr":
                    tag = tagStr + "fr";
                    break;
                case "de":
                    tag = tagStr + "de";
                    break;
                case "ar":
                    tag = tagStr + "ar";
                    break;
                case "es":
                    tag = tagStr + "en";
                    break;
                default:
                    tag = tagStr + "en";
                    break;
            }
            return LanguageResManager.GetResourceValue(tag);
        }

        /// <summary>
        /// Records the sign-up view, shows the sign-up panel and clears the previous error before
        /// resetting the form.
        /// </summary>
        private void SignupBtn_Click(object sender, RoutedEventArgs e)
        {
            UMSReportUseRecordManager.GetInstence().Record(ControlViewEnum.UMSSignUpView);
            SignUpPanel.Visibility = Visibility.Visible;
            SignInPanel.Visibility = Visibility.Collapsed;

            CleanErrorMsg();

            UMSViewModel vm = (this.DataContext as UMSViewModel);
            if (vm != null)
            {
                // Empties the registration fields on the view model so an earlier attempt's values
                // do not carry over; skipped when DataContext is not a UMSViewModel.
                vm.RegEmail = "";
                vm.RegPass = "";
                vm.RegConfirmPass = "";

                // Sets the empty-field hint text on the three sign-up inputs.
                txtUserName1.Tag = LanguageResManager.GetResourceValue("UMS_Login_EmailEmptyTips");
                passBox1.Tag = LanguageResManager.GetResourceValue("UMS_Login_PasswordEmptyTips");
                passBox2.Tag = LanguageResManager.GetResourceValue("UMS_CreateNew_SurePassword");
            }
        }

        /// <summary>
        /// Blanks the shared error text and hides it, keeping its layout space because Hidden is
        /// used rather than Collapsed.
        /// </summary>
        private void CleanErrorMsg()
        {
            UMSViewModel vm = this.DataContext as UMSViewModel;
            if (vm != null)
            {
                vm.ErrorTips = "";
                vm.ErrorTipsVisual = Visibility.Hidden;
            }
        }

        private void arrowBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Focusing a text box removes its hint and clears any shown error.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box != null)
            {
                box.Tag = "";
            }

            CleanErrorMsg();
        }

        /// <summary>
        /// Restores the hint only if the box was left empty; every text box uses the email hint,
        /// whichever box it is.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box != null && string.IsNullOrEmpty(box.Text))
            {
                box.Tag = LanguageResManager.GetResourceValue("UMS_Login_EmailEmptyTips");
            }
        }

        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            PasswordBox box = sender as PasswordBox;
            if (box != null)
            {
                box.Tag = "";
            }

            CleanErrorMsg();
        }

        /// <summary>
        /// Same as the text box case, but checks Password because a PasswordBox has no Text.
        /// </summary>
        private void PasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            PasswordBox box = sender as PasswordBox;
            if (box != null && string.IsNullOrEmpty(box.Password))
            {
                box.Tag = LanguageResManager.GetResourceValue("UMS_Login_PasswordEmptyTips");
            }
        }

        private void topImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }


        /// <summary>
        /// Returning to sign-in also hides the third-party sign-up panel, so no sign-up panel stays
        /// visible behind it.
        /// </summary>
        private void SigninBtn_Click(object sender, RoutedEventArgs e)
        {
            SignUpPanel.Visibility = Visibility.Collapsed;
            UMSReportUseRecordManager.GetInstence().Record(ControlViewEnum.UMSSignInView);

            this.Third_SignUpPanel.Visibility = Visibility.Collapsed;

            SignInPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clears errors first; with isThird false the regular sign-up panel replaces sign-in,
        /// otherwise both regular panels are hidden and focus moves to the third-party name field.
        /// </summary>
        public void SwitchToCreateView(bool isThird = false)
        {
            CleanErrorMsg();

            if (!isThird)
            {
                this.SignUpPanel.Visibility = Visibility.Visible;
                SignInPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.SignUpPanel.Visibility = Visibility.Collapsed;
                this.SignInPanel.Visibility = Visibility.Collapsed;

                this.Third_NameBorder1.Focus();
                this.Third_SignUpPanel.Visibility = this.Visibility;
            }

        }

        public void ActiveWindow()
        {
            _childWindowModel.BaswWindow.Activate();
        }

        /// <summary>
        /// The sender's Tag, converted to text, is passed to LoginThirdCloud; nothing happens when
        /// DataContext is not a UMSViewModel.
        /// </summary>
        private void ImageBtnControl_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = sender as FrameworkElement;
            if (btn != null)
            {
                UMSViewModel model = GetDataContext();
                if (model != null)
                {
                    string tag = btn.Tag.ToString();
                    model.LoginThirdCloud(tag);
                }
            }

        }

        public UMSViewModel GetDataContext()
        {
            return this.DataContext as UMSViewModel;
        }

        /// <summary>
        /// Raises the window-closed event with true on the window model; does nothing when no model
        /// was given.
        /// </summary>
        public void Close()
        {
            if (_childWindowModel != null)
            {
                _childWindowModel.OnWindowClosedEvent(true);
            }
        }

        /// <summary>
        /// Removes the hint from the sign-in boxes when the view model already holds a password or
        /// email, so the hint does not cover a filled value.
        /// </summary>
        public void SetBoxTagTips()
        {
            var vm = GetDataContext();
            if (vm != null)
            {
                if (!string.IsNullOrEmpty(vm.Pass))
                {
                    this.passBox.Tag = "";
                }
                if (!string.IsNullOrEmpty(vm.Email))
                {
                    this.txtUserName.Tag = "";
                }
            }
        }

        private void Btn_BackLogin_Click(object sender, RoutedEventArgs e)
        {
            UMSReportUseRecordManager.GetInstence().Record(ControlViewEnum.UMSSignInView);
            ResetPasswdPanel.Visibility = Visibility.Collapsed;

            SignInPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Resets the send button label and error line from any earlier attempt, then sets the
        /// email box hint depending on whether it already holds text.
        /// </summary>
        private void ForgetPwd_Click(object sender, RoutedEventArgs e)
        {
            SetSendEmailError("");
            SetSendEmailBtnContent(LanguageResManager.GetResourceValue("UMS_ForgetView_SendButton"));

            if (!string.IsNullOrEmpty(this.txtEmailName.Text))
            {
                this.txtEmailName.Tag = "";
            }
            else
            {
                this.txtEmailName.Tag = LanguageResManager.GetResourceValue("FeedBackControl_ThemeTitle");
            }
            UMSReportUseRecordManager.GetInstence().Record(ControlViewEnum.UMSForgetPwdView);
            ResetPasswdPanel.Visibility = Visibility.Visible;

            SignInPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Validates the email with EmailRule first; an invalid address clears the busy flag and
        /// returns without a request.
        /// </summary>
        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            if (_isSendEmail)
                return;
            _isSendEmail = true;

            SetSendEmailError("");
            string email = this.txtEmailName.Text;
            var check = new AttachBehavior.ValidationHelper.EmailRule();
            if (!check.Validate(email, null).IsValid)
            {
                _isSendEmail = false;
                return;
            }

            UMSViewModel vm = GetDataContext();
            if (vm != null)
            {
                // Disables the button and marks the view model as running before the worker thread
                // starts.
                SetSendEmailLoading(false);

                FunctionInvoke.InvokeByThread(() =>
                {
                    // ForgetPasswd runs on the worker thread, so the UI thread stays responsive
                    // while the request is made.
                    bool isOK = vm.ForgetPasswd(email);
                    if (isOK)
                    {
                        // On success the button is enabled again, but _isSendEmail stays set, so
                        // clicks are ignored while the success label is shown for ten seconds
                        // before the default label returns.
                        SetSendEmailLoading(true);

                        SetSendEmailBtnContent(LanguageResManager.GetResourceValue("UMS_Login_Forgot_SendSuccess_BtnText"));
                        Thread.Sleep(10000);
                        SetSendEmailBtnContent(LanguageResManager.GetResourceValue("UMS_ForgetView_SendButton"));
                    }
                    else
                    {
                        // Prefers the error text from CloudManager.LastErrors and falls back to a
                        // generic localized failure message when that is empty.
                        string errorTag = CloudManager.LastErrors;
                        if (string.IsNullOrEmpty(errorTag))
                        {
                            errorTag = LanguageResManager.GetResourceValue("UMS_Login_Forgot_SendFailed_Text");
                        }
                        SetSendEmailError(errorTag);
                        SetSendEmailBtnContent(LanguageResManager.GetResourceValue("UMS_Login_Forgot_ResetSend_Text"));
                    }

                    // Both outcomes finish here: the button is enabled, IsLoginRun is cleared and
                    // a new request is allowed.
                    SetSendEmailLoading(true);
                    _isSendEmail = false;

                }, "ForgetPasswdThread");
            }
        }

        /// <summary>
        /// Returns false if the email or password binding has a validation error; a box without a
        /// binding counts as valid.
        /// </summary>
        public bool CheckCanLogin()
        {
            var bindingExp = txtUserName.GetBindingExpression(TextBox.TextProperty);
            var bindingExp1 = passBox.GetBindingExpression(AttachBehavior.ValidationHelper.PasswordBoxHelper.PasswordProperty);

            if ((bindingExp != null && bindingExp.HasValidationError) || (bindingExp1 != null && bindingExp1.HasValidationError))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same rule as CheckCanLogin, applied to the sign-up email, password and confirmation
        /// boxes.
        /// </summary>
        public bool CheckCanSignUp()
        {
            var bindingExp = txtUserName1.GetBindingExpression(TextBox.TextProperty);
            var bindingExp1 = passBox1.GetBindingExpression(AttachBehavior.ValidationHelper.PasswordBoxHelper.PasswordProperty);
            var bindingExp2 = passBox2.GetBindingExpression(AttachBehavior.ValidationHelper.PasswordBoxHelper.PasswordProperty);

            if ((bindingExp != null && bindingExp.HasValidationError) || (bindingExp1 != null && bindingExp1.HasValidationError)
                || (bindingExp2 != null && bindingExp2.HasValidationError))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same check over the third-party sign-up fields.
        /// </summary>
        public bool CheckCanThirdSignUp()
        {
            var bindingExp = Third_txtUserName1.GetBindingExpression(TextBox.TextProperty);
            var bindingExp1 = Third_passBox1.GetBindingExpression(AttachBehavior.ValidationHelper.PasswordBoxHelper.PasswordProperty);
            var bindingExp2 = Third_passBox2.GetBindingExpression(AttachBehavior.ValidationHelper.PasswordBoxHelper.PasswordProperty);

            if ((bindingExp != null && bindingExp.HasValidationError) || (bindingExp1 != null && bindingExp1.HasValidationError)
                || (bindingExp2 != null && bindingExp2.HasValidationError))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Posted to the main thread because btnSendEmail_Click calls it from its worker thread.
        /// </summary>
        private void SetSendEmailBtnContent(string msg)
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {
                btnSendEmail.Content = msg;
            });
        }

        private void SetSendEmailError(string msg)
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {
                TBK_SendEmailError.Text = msg;
            });
        }

        /// <summary>
        /// false disables the button and sets IsLoginRun on the view model; true does the reverse,
        /// so the two always hold opposite values.
        /// </summary>
        private void SetSendEmailLoading(bool isEnabled)
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {
                btnSendEmail.IsEnabled = isEnabled;
                UMSViewModel vm = GetDataContext();
                if (vm != null)
                {
                    vm.IsLoginRun = !isEnabled;
                }
            });
        }
    }
}
