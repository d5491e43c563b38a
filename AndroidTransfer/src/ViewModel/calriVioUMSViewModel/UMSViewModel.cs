/*
 * Backs the account panel, the login window and the account-detail view with one view model that
 * talks to the static CloudManager for login, registration, third-party sign-in, profile edits and
 * sign-out. Most actions validate or guard on the calling thread, run the cloud call through
 * FunctionInvoke.InvokeByThread, and push visible results back through
 * FunctionInvoke.InvokeByMainThread. Successful logins, registrations and binds all funnel into
 * LoadCloudInfo, which copies CloudManager.UserRealInfo into the bound properties.
 * IsEnabledLoginBtn and IsLoginRun act as the busy state for login-style commands. _isUpdateData
 * keeps refreshes and sign-out apart, and a one-shot timer re-polls the server after an email
 * change until the address is active.
 */
using AndroidTransfer.AttachBehavior.ValidationHelper;
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.UMSControls;
using AndroidTransfer.View.ViewControl.UMSControls.PopUpWindow;
using AndroidTransfer.ViewModel.WindowViewModel;
using CloudManagerment;
using CloudManagerment.Model;
using Handy.Net;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ToolsHelper;
using ToolsHelper.GoogleTracing;
using ToolsHelper.Plist;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using ToolsHelper.AESManager;
using AESManager = ToolsHelper.AESManager;
namespace AndroidTransfer.ViewModel.calriVioUMSViewModel
{
    /// <summary>
    /// Set as DataContext of the login window, the password window and the detail control it
    /// creates, so all of those views read and write the same fields below.
    /// </summary>
    public class UMSViewModel : ViewModelBase
    {
        /// <summary>
        /// Login window currently on screen. It is non-null only between its creation in
        /// OpenLoginWindow and the return of OpenChildWindow; the CanExecute checks,
        /// CloseLoginWindow and ActiveLoading all test it.
        /// </summary>
        private LoginUMSControl _loginWindow;
        /// <summary>
        /// Detail view created by OnOpenDetailCommand. ModifyUserNickName notifies it when a rename
        /// finishes, and it stays null until the detail view is first opened.
        /// </summary>
        private calriVioUserInfoDetailControl detailControl;
        /// <summary>
        /// True while UpdateInfo's worker is refreshing. UpdateInfo returns early when it is set,
        /// and OnSignOutCommand waits for it to clear before wiping fields.
        /// </summary>
        private bool _isUpdateData=false;
        /// <summary>
        /// Third-party account handed to OauthThirdAccount when OnCreateThirdAccountCommand links
        /// it to an email and password.
        /// </summary>
        private ThirdAccountInfo thirdAccount;

        /// <summary>
        /// AutoLogin only queues background work, so the constructor returns before any stored
        /// login is checked; UpdateLangAndTheme then hooks the language-change event for this
        /// instance.
        /// </summary>
        public UMSViewModel()
        {
            AutoLogin();

            UpdateLangAndTheme();
        }

        /// <summary>
        /// Visible once LoadCloudInfo has loaded an account, and collapsed again only after a
        /// successful SignOut.
        /// </summary>
        private Visibility isLoginUMSVisual = Visibility.Collapsed;

        /// <summary>
        /// 是否显示UMS菜单界面
        /// </summary>
        public Visibility IsLoginUMSVisual
        {
            get { return isLoginUMSVisual; }
            set
            {
                isLoginUMSVisual = value;
                OnPropertyChanged("IsLoginUMSVisual");
            }
        }

        /// <summary>
        /// Shown only for accounts that ValidateIsFirst does not flag, that is, accounts with their
        /// own email and a non-default password.
        /// </summary>
        private Visibility isShowLogin = Visibility.Collapsed;
        /// <summary>
        /// 是否显示登录信息
        /// </summary>
        public Visibility IsShowLogin
        {
            get { return isShowLogin; }
            set
            {
                isShowLogin = value;
                OnPropertyChanged("IsShowLogin");
            }
        }

        private string _userName = "--";
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                // Nicknames with the automatic-registration prefix display a localised placeholder
                // and leave _modUserName untouched, so the edit box is not seeded with the
                // generated name. Any other value also becomes the edit text. The value must not
                // be null, because StartsWith is called on it.
                if (value.StartsWith("simple_automatic_register"))
                {
                    _userName = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_UnKnownName");
                }
                else
                {
                    _userName = value;

                    _modUserName = value;
                }
                OnPropertyChanged("UserName");
            }
        }

        private string _thirdCreateNikename = "--";
        /// <summary>
        /// 用户昵称
        /// </summary>
        public string ThirdCreateNikename
        {
            get
            {
                return _thirdCreateNikename;
            }
            set
            {
                _thirdCreateNikename = value;
                OnPropertyChanged("ThirdCreateNikename");
            }
        }

        private string _thirdCreateTitle = "--";
        /// <summary>
        /// 用户昵称
        /// </summary>
        public string ThirdCreateTitle
        {
            get
            {
                return _thirdCreateTitle;
            }
            set
            {
                _thirdCreateTitle = value;
                OnPropertyChanged("ThirdCreateTitle");
            }
        }


        /// <summary>
        /// Editable copy of the nickname. ModifyUserNickName trims and sends it, then either
        /// promotes it to UserName or, on failure, resets it from UserName.
        /// </summary>
        private string _modUserName;
        public string ModUserName
        {
            get { return _modUserName; }
            set
            {
                _modUserName = value;
                OnPropertyChanged("ModUserName");
            }
        }

        private string _pass = "";
        /// <summary>
        /// 密码
        /// </summary>
        public string Pass
        {
            get
            {
                return _pass;
            }
            set
            {
                _pass = value;
                OnPropertyChanged("Pass");
            }
        }

        private string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                // While IsSetEmail is false, every new Email is mirrored into ModEmail.
                // LoadCloudInfo and ModfiyEmail set IsSetEmail first, so the mirror uses the
                // current flag.
                if (!IsSetEmail)
                {
                    ModEmail = value;
                }

                OnPropertyChanged("Email");
            }
        }

        /// <summary>
        /// Address the user was logged in with before EmailAreadyExist switched to the occupied
        /// email. It is passed to ReplaceLicence, and restored if that login does not complete.
        /// </summary>
        private string _oldEmail = "";

        private string _modEmail;
        public string ModEmail
        {
            get { return _modEmail; }
            set
            {
                _modEmail = value;
                OnPropertyChanged("ModEmail");
            }
        }

        private string _regemail;
        /// <summary>
        /// 注册邮箱
        /// </summary>
        public string RegEmail
        {
            get
            {
                return _regemail;
            }
            set
            {
                _regemail = value;
                OnPropertyChanged("RegEmail");
            }
        }

        private string _regpass = "";
        /// <summary>
        /// 注册密码
        /// </summary>
        public string RegPass
        {
            get
            {
                return _regpass;
            }
            set
            {
                _regpass = value;
                OnPropertyChanged("RegPass");
            }
        }


        private string _regConfirmPass = "";
        /// <summary>
        /// 注册确认密码
        /// </summary>
        public string RegConfirmPass
        {
            get
            {
                return _regConfirmPass;
            }
            set
            {
                _regConfirmPass = value;
                OnPropertyChanged("RegConfirmPass");
            }
        }

        /// <summary>
        /// Starts as the default head image named by the resource key, and falls back to it
        /// whenever downloaded or stored bytes do not convert to a bitmap.
        /// </summary>
        private ImageSource _userIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("CloudDefaultHead_Min")));
        /// <summary>
        /// 用户头像
        /// </summary>
        public ImageSource UserIcon
        {
            get
            {
                return _userIcon;
            }
            set
            {
                _userIcon = value;
                OnPropertyChanged("UserIcon");
            }
        }

        /// <summary>
        /// Passed to Login and CreateAccount. LoadHistoryUserInfo restores a saved password only
        /// while this is true.
        /// </summary>
        private bool _isRememberMe = true;
        /// <summary>
        /// 是否记住登录状态
        /// </summary>
        public bool IsRememberMe
        {
            get { return _isRememberMe; }
            set
            {
                _isRememberMe = value;
                OnPropertyChanged("IsRememberMe");
            }
        }

        private string _errorTips = "";
        /// <summary>
        /// 错误提示
        /// </summary>
        public string ErrorTips
        {
            get { return _errorTips; }
            set
            {
                _errorTips = value;
                OnPropertyChanged("ErrorTips");
            }
        }

        /// <summary>
        /// Doubles as the busy flag. OnLoginCommand and both create-account commands return at once
        /// while it is false; each sets it false before its worker starts and back to true on the
        /// main thread when the worker ends.
        /// </summary>
        private bool _isEnabledLoginBtn = true;
        /// <summary>
        /// 是否开启登录按钮
        /// </summary>
        public bool IsEnabledLoginBtn
        {
            get { return _isEnabledLoginBtn; }
            set
            {
                _isEnabledLoginBtn = value;
                OnPropertyChanged("IsEnabledLoginBtn");
            }
        }

        /// <summary>
        /// Holds the inverse of IsEnabledLoginBtn during login, registration and third-party
        /// sign-in.
        /// </summary>
        private bool _isLoginRun;
        /// <summary>
        /// 登录是否运行中
        /// </summary>
        public bool IsLoginRun
        {
            get { return _isLoginRun; }
            set
            {
                _isLoginRun = value;
                OnPropertyChanged("IsLoginRun");
            }
        }
        /// <summary>
        /// Hidden rather than Collapsed, so the error line keeps its layout space while no tip is
        /// shown.
        /// </summary>
        private Visibility _errorTipsVisual = Visibility.Hidden;

        /// <summary>
        /// 是否显示错误信息
        /// </summary>
        public Visibility ErrorTipsVisual
        {
            get { return _errorTipsVisual; }
            set
            {
                _errorTipsVisual = value;
                OnPropertyChanged("ErrorTipsVisual");
            }
        }

        /// <summary>
        /// Built by CreateProtoclTextBtn from a localised sentence with inline buttons, and
        /// replaced with a new TextBlock each time that method runs.
        /// </summary>
        private TextBlock _third_PolicyTextBlock;
        public TextBlock Third_PolicyTextBlock
        {
            get { return _third_PolicyTextBlock; }
            set
            {
                _third_PolicyTextBlock = value;
                OnPropertyChanged("Third_PolicyTextBlock");
            }
        }

        /// <summary>
        /// Holds the nickname of the linked account for this service, or an empty string when none
        /// is linked. GetThirdServes fills it; unbinding or sign-out clears it. The two properties
        /// below follow the same rule.
        /// </summary>
        private string _googleService;
        public string GoogleService
        {
            get { return _googleService; }
            set
            {
                _googleService = value;
                OnPropertyChanged("GoogleService");
            }
        }

        private string _facebookService;
        public string FacebookService
        {
            get { return _facebookService; }
            set
            {
                _facebookService = value;
                OnPropertyChanged("FacebookService");
            }
        }

        private string _twitterService;
        public string TwitterService
        {
            get { return _twitterService; }
            set
            {
                _twitterService = value;
                OnPropertyChanged("TwitterService");
            }
        }

        /// <summary>
        /// Copied from LoginInfo.is_active. OpenModifyPasswdWindow refuses to open while it is
        /// false, and the activation timer keeps polling until the server reports it true.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// 邮箱是否验证过
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                OnPropertyChanged("IsActive");
            }
        }

        private bool _canModifyEmail = false;
        public bool CanModifyEmail
        {
            get { return _canModifyEmail; }
            set
            {
                _canModifyEmail = value;

                // Only false values are echoed to the console; the change notification is raised
                // either way.
                if (!value)
                {
                    Console.WriteLine("_canModifyEmail:" + value.ToString());
                }
                OnPropertyChanged("CanModifyEmail");

            }
        }

        /// <summary>
        /// True while ModifyUserAvatar's worker uploads the chosen file; it is set and cleared on
        /// the worker thread.
        /// </summary>
        private bool _isUpdatingAvatar;
        public bool IsUpdatingAvatar
        {
            get { return _isUpdatingAvatar; }
            set
            {
                _isUpdatingAvatar = value;

                OnPropertyChanged("IsUpdatingAvatar");

            }
        }

        /// <summary>
        /// Result of ValidateIsFirst: true for accounts still on an auto-registered email or a
        /// default password. It hides IsShowLogin and blocks binding third-party accounts.
        /// </summary>
        private bool _isFirst;

        public bool IsFirst
        {
            get { return _isFirst; }
            set
            {
                _isFirst = value;
                OnPropertyChanged("IsFirst");
            }
        }

        /// <summary>
        /// Set from whether the account email still begins with the automatic-registration prefix.
        /// While it is true, Email changes are not mirrored into ModEmail and IsVerifyEmail is
        /// forced true.
        /// </summary>
        private bool _isSetEmail;
        /// <summary>
        /// 账户是否修改过邮箱
        /// </summary>
        public bool IsSetEmail
        {
            get { return _isSetEmail; }
            set
            {
                _isSetEmail = value;
                OnPropertyChanged("IsSetEmail");

            }
        }

        /// <summary>
        /// Copied straight from LoginInfo.is_default_password.
        /// </summary>
        private bool _isSetPassword;
        /// <summary>
        /// 账户是否修改过密码
        /// </summary>
        public bool IsSetPassword
        {
            get { return _isSetPassword; }
            set
            {
                _isSetPassword = value;
                OnPropertyChanged("IsSetPassword");
            }
        }

        /// <summary>
        /// True only during EmailAreadyExist's login attempt. It makes OpenLoginWindow skip loading
        /// history, and makes a successful OnLoginCommand replace the licence; that login then
        /// clears it.
        /// </summary>
        private bool _isReplaceLicence = false;
        /// <summary>
        /// Set true on the main thread when GetGetCoupon receives at least one coupon.
        /// </summary>
        private bool _isExistCoupon = false;

        public bool IsExistCoupon
        {
            get { return _isExistCoupon; }
            set
            {
                _isExistCoupon = value;
                OnPropertyChanged("IsExistCoupon");
            }
        }

        private bool _isUsedCoupon = true;
        public bool IsUsedCoupon
        {
            get { return _isUsedCoupon; }
            set
            {
                _isUsedCoupon = value;
                OnPropertyChanged("IsUsedCoupon");
            }
        }

        /// <summary>
        /// Made visible after AutoRegister loads a first-time account, and collapsed when the
        /// detail view opens.
        /// </summary>
        private Visibility _hintCorVisiblity = Visibility.Collapsed;
        public Visibility HintCorVisiblity
        {
            get { return _hintCorVisiblity; }
            set
            {
                _hintCorVisiblity = value;
                OnPropertyChanged("HintCorVisiblity");
            }
        }

        /// <summary>
        /// Derived rather than user-set: it equals IsActive, except that an account with IsSetEmail
        /// true always counts as verified. LoadCloudInfo and UpdateInfo recompute it.
        /// </summary>
        public bool IsVerifyEmail
        {
            get { return _isVerifyEmail; }
            set
            {
                _isVerifyEmail = value;
                OnPropertyChanged("IsVerifyEmail");
            }
        }


        private ICommand _signOutCommand;
        /// <summary>
        /// 退出登录
        /// </summary>
        public ICommand SignOutCommand
        {
            get
            {
                // Each read builds a new RelayCommand with no CanExecute check, so sign-out is
                // always available.
                return new RelayCommand((para) => OnSignOutCommand());
            }
            set { _signOutCommand = value; OnPropertyChanged("SignOutCommand"); }
        }

        private ICommand _loginCommand;
        /// <summary>
        /// 登录命令
        /// </summary>
        public ICommand LoginCommand
        {
            get
            {
                // CanExecuteLogin ties the button to the login window's own field checks.
                // OnLoginCommand still repeats the email and password rules before calling the
                // server.
                return new RelayCommand((para) => OnLoginCommand(), (para) => CanExecuteLogin(para));
            }
            set { _loginCommand = value; OnPropertyChanged("LoginCommand"); }
        }

        private ICommand _createAccountCommand;
        /// <summary>
        /// 创建账户命令
        /// </summary>
        public ICommand CreateAccountCommand
        {
            get
            {
                // Enabled only while the login window exists and its sign-up fields pass
                // CheckCanSignUp.
                return new RelayCommand((param) => OnCreateAccountCommand(), (param) => CanExecuteSignUp(param));
            }
            set { _createAccountCommand = value; OnPropertyChanged("CreateAccountCommand"); }
        }

        private ICommand _createThirdAccountCommand;
        /// <summary>
        /// 创建第三方账户
        /// </summary>
        public ICommand CreateThirdAccountCommand
        {
            get
            {
                // The command parameter is passed on, but OnCreateThirdAccountCommand acts only on
                // the registration fields and thirdAccount.
                return new RelayCommand((param) => OnCreateThirdAccountCommand(param), (param) => CanExecuteThirdSignUp(param));
            }
            set { _createThirdAccountCommand = value; OnPropertyChanged("CreateAccountCommand"); }
        }

        private ICommand _backCommand;
        /// <summary>
        /// 返回命令
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                // Back is always executable; OnBackCommand shows what it tears down.
                return new RelayCommand((param) => OnBackCommand());
            }
            set { _backCommand = value; OnPropertyChanged("CreateAccountCommand"); }
        }

        /// <summary>
        /// 自动登录
        /// </summary>
        private void AutoLogin()
        {
            // Runs the stored-credential login off the UI thread. On success the account is loaded
            // into the view at once, and UpdateUserInfo then asks the server for fresher data. A
            // failed auto login leaves every field at its default.
            FunctionInvoke.InvokeByThread(() =>
            {
                if (CloudManagerment.CloudManager.AutoLogin())
                {
                    LoadCloudInfo();

                    //异步同步用户数据
                    CloudManagerment.CloudManager.UpdateUserInfo();

                }
            }, null);
        }

        /// <summary>
        /// 打开登录窗口
        /// </summary>
        public void OpenLoginWindow()
        {
            // Only one login window can be open at a time; a second call while one is open does
            // nothing.
            if (_loginWindow == null)
            {
                // Clears any tip from an earlier attempt without resolving an error message.
                SetErrorTips("", false);
                // In replace-licence mode, EmailAreadyExist has already put the new address in
                // Email and cleared Pass, so loading the stored account here would overwrite them.
                if (!_isReplaceLicence)
                {
                    LoadHistoryUserInfo();
                }
                ChildWindowModel model = new ChildWindowModel();
                _loginWindow = new LoginUMSControl(model);
                model.ContentControl = _loginWindow;
                // The window binds to this instance, so its inputs write straight into Email, Pass
                // and the registration properties.
                _loginWindow.DataContext = this;
                _loginWindow.SetBoxTagTips();
                ChildWindowManager.GetInstance().OpenChildWindow(model, true);
                // Reached when OpenChildWindow returns. From here on, CanExecuteLogin and
                // CanExecuteSignUp report false and CloseLoginWindow does nothing.
                _loginWindow = null;
            }
        }

        /// <summary>
        /// 关闭登录窗口
        /// </summary>
        public void CloseLoginWindow()
        {
            // Closes the login window if one is open. LoadCloudInfo calls this on the main thread
            // after any successful sign-in.
            if (_loginWindow != null)
            {
                _loginWindow.Close();
            }
        }

        /// <summary>
        /// 检查能否执行登录
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanExecuteLogin(object obj)
        {
            // False whenever no login window is open, so the command cannot fire from elsewhere.
            return _loginWindow != null && _loginWindow.CheckCanLogin();
        }

        private bool CanExecuteSignUp(object obj)
        {
            return _loginWindow != null && _loginWindow.CheckCanSignUp();
        }

        /// <summary>
        /// 执行登录
        /// </summary>
        private void OnLoginCommand()
        {
            // A login, registration or third-party sign-in already in progress makes this a no-op.
            if (!IsEnabledLoginBtn)
            {
                return;
            }
            ErrorTipsVisual = Visibility.Hidden;
            IsEnabledLoginBtn = false;
            IsLoginRun = true;

            // Email is checked before the password, so only the first failing rule's message is
            // shown. Each failure restores the button state before returning.
            ValidationResult re = new EmailRule().Validate(Email, null);
            if (!re.IsValid)
            {
                SetErrorTips(re.ErrorContent.ToString(), true);
                IsEnabledLoginBtn = true;
                IsLoginRun = false;
                return;
            }

            ValidationResult ret = new PasswordRule().Validate(Pass, null);
            if (!ret.IsValid)
            {
                SetErrorTips(ret.ErrorContent.ToString(), true);
                IsEnabledLoginBtn = true;
                IsLoginRun = false;
                return;
            }

            // The server call runs on a named worker thread; only the final button reset is
            // marshalled back to the UI thread.
            FunctionInvoke.InvokeByThread(() =>
            {

                if (CloudManagerment.CloudManager.Login(Email, Pass, IsRememberMe))
                {
                    //统计
                    TracingUserAction.getInstence().CreateUMSActionToAnayticsLibrary(UMSEventAction.UMSLogin, TracingUserAction._umsSuccessLab, false);
                    // After a successful login in replace mode, the licence key read from the
                    // config file is moved from _oldEmail to the new account. An absent key or a
                    // failed replace is only logged, and the login still counts.
                    if (_isReplaceLicence)
                    {
                        string regKey = ReadRegisterKey();
                        if (!string.IsNullOrEmpty(regKey))
                        {
                            if (!CloudManagerment.CloudManager.ReplaceLicence(regKey, _oldEmail))
                            {
                                LogMessager.WriteInfo("ReplaceLicence Failed:" + CloudManagerment.CloudManager.LastErrors);
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("ReadRegisterKey Key is NULL");
                        }
                    }
                    // Cleared on every successful login, so later logins do not replace the
                    // licence again.
                    _isReplaceLicence = false;
                    LoadCloudInfo();
                }
                else
                {
                    //统计
                    TracingFailAction(UMSEventAction.UMSLogin);

                    // A payment-required error ("PaymentRequired" or "402") keeps the typed
                    // password, while any other failure clears Pass. Both show the message from
                    // GetErrorMsg.
                    if (CloudManagerment.CloudManager.LastErrorCode == "PaymentRequired" || CloudManagerment.CloudManager.LastErrorCode == "402")
                    {
                        SetErrorTips("", true);
                    }
                    else
                    {
                        Pass = "";
                        SetErrorTips("", true);
                    }
                }

                // Runs after success and failure alike, so the button is re-enabled either way.
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    IsLoginRun = false;
                    IsEnabledLoginBtn = true;
                });
            }, "UMSCloudLoginThread");
        }

        /// <summary>
        /// 加载云空间信息
        /// </summary>
        /// <returns></returns>
        private bool LoadCloudInfo()
        {
            // Copies the current UserRealInfo into the bound properties and closes the login
            // window. It returns true in both branches; a null UserRealInfo only logs and shows
            // the server error instead.
            if (CloudManagerment.CloudManager.UserRealInfo != null)
            {
                //同步UMS客户端记录
                UMSReportUseRecordManager.GetInstence().ReadLocalAndUpload();
                UserInfo info = CloudManagerment.CloudManager.UserRealInfo;
                UserName = info.LoginInfo.nickname;
                // IsSetEmail and IsSetPassword are set before IsFirst and Email. ValidateIsFirst
                // reads the same server data, and the Email setter needs IsSetEmail to be current
                // when it decides whether to mirror into ModEmail.
                IsSetEmail = info.LoginInfo.email.StartsWith("simple_automatic_register");
                IsSetPassword = info.LoginInfo.is_default_password;
                IsFirst = ValidateIsFirst();
                IsLoginUMSVisual = Visibility.Visible;
                // First-time accounts, as ValidateIsFirst defines them, keep the account panel
                // visible but hide the login information.
                IsShowLogin = IsFirst ? Visibility.Collapsed : Visibility.Visible;
                Email = info.LoginInfo.email;
                IsActive = info.LoginInfo.is_active;
                // IsVerifyEmail follows IsActive, except that auto-registered emails are treated
                // as verified.
                IsVerifyEmail = IsActive;
                if (IsSetEmail)
                {
                    IsVerifyEmail = true;
                }
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    CloseLoginWindow();
                });

                // With no stored image, the manager is asked for one. The icon step below still
                // falls back to the default head image if the bytes do not convert.
                if (info.image == null)
                {
                    CloudManagerment.CloudManager.UpdateUserImage();
                }

                GetThirdServes(info);

                // The bitmap is built and assigned on the main thread, where UserIcon is bound.
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    BitmapSource _sourece = ImageHelper.ConvertBytesToBitmapSource(info.image);
                    if (_sourece != null)
                    {
                        UserIcon = _sourece;
                    }
                    else
                    {
                        UserIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("CloudDefaultHead_Min")));
                    }
                });
            }
            else
            {
                LogMessager.WriteInfo("LoadCloudInfo Failed UserRealInfo is NULL");
                SetErrorTips("", true);
            }
            return true;
        }

        /// <summary>
        /// Resets all three service names before scanning the oauth list, so a service absent from
        /// the list shows as unlinked. Unknown service strings are ignored, and if a service
        /// appears twice the later nickname wins.
        /// </summary>
        private void GetThirdServes(UserInfo info)
        {
            //用户第三方登录信息
            var loginInfo = info.LoginInfo;
            GoogleService = "";
            FacebookService = "";
            TwitterService = "";
            if (loginInfo.oauths != null && loginInfo.oauths.Count > 0)
            {
                foreach (var iter in loginInfo.oauths)
                {
                    if (iter.service == "google")
                    {
                        GoogleService = iter.nickname;
                    }
                    else if (iter.service == "facebook")
                    {
                        FacebookService = iter.nickname;
                    }

                    else if (iter.service == "twitter")
                    {
                        TwitterService = iter.nickname;
                    }
                }
            }
        }
        /// <summary>
        /// 返回到登录界面
        /// </summary>
        private void OnBackCommand()
        {
            // Closes the transfer-control view that holds the detail control and clears the main
            // view model's transfer state. It also stops the activation timer and marks the detail
            // view closed, so StartUpdateTimer stops scheduling.
            var _controlCaches = ProgramCaches.getInstence();
            HomeMainViewModel viewModel = _controlCaches.MainWindowVM;
            MainWindow mainwindow = _controlCaches.MainWindowObject;
            mainwindow.CloseTransferControlView(false, false);
            viewModel.SetTransferControlState(false);
            StopUpdateTimer();
            IsShowDetail = false;
        }

        /// <summary>
        /// 创建新账户
        /// </summary>
        public void OnCreateAccountCommand()
        {
            //统计
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Button, "User Register link", "Successfully");
            // The click is tracked before this guard, so it is counted even when a request is
            // already running and nothing else happens.
            if (!IsEnabledLoginBtn)
            {
                return;
            }
            // Mismatched passwords are rejected locally with a localised tip before the button is
            // disabled, so no request is sent.
            if (RegPass != RegConfirmPass)
            {
                SetErrorTips(LanguageResManager.GetResourceValue("UMS_CreateNew_PasswordComfirmErrorTips"), true);
                return;
            }
            IsEnabledLoginBtn = false;
            IsLoginRun = true;
            FunctionInvoke.InvokeByThread(() =>
            {
                if (CloudManagerment.CloudManager.CreateAccount(RegEmail, RegPass, RegConfirmPass, IsRememberMe))
                {
                    //统计
                    TracingUserAction.getInstence().CreateUMSActionToAnayticsLibrary(UMSEventAction.UMSCreateAccount, TracingUserAction._umsSuccessLab, false);
                    // On success the new credentials are copied into the login fields on the main
                    // thread and the registration fields are cleared. LoadCloudInfo then runs on
                    // the worker and closes the login window.
                    FunctionInvoke.InvokeByMainThread(() =>
                    {
                        Email = RegEmail;
                        Pass = RegPass;
                        RegEmail = "";
                        RegPass = "";
                    });
                    LoadCloudInfo();

                }
                else
                {
                    //统计
                    TracingFailAction(UMSEventAction.UMSCreateAccount);
                    SetErrorTips("", true);
                }
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    IsLoginRun = false;
                    IsEnabledLoginBtn = true;
                });
            }, "UMSRegUserThread");
        }

        /// <summary>
        /// 退出
        /// </summary>
        public void OnSignOutCommand()
        {
            // Field clearing and SignOut happen on a worker, so the UI thread is not blocked while
            // an UpdateInfo refresh finishes.
            FunctionInvoke.InvokeByThread(() =>
            {
                // Polls once a second until UpdateInfo clears _isUpdateData, so a running refresh
                // cannot write account data back after the fields are wiped.
                while (_isUpdateData)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                UserName = "";
                Pass = "";
                RegConfirmPass = "";
                GoogleService = "";
                FacebookService = "";
                TwitterService = "";
                // The icon and coupon list are cleared on the main thread even if SignOut fails.
                // Only a successful SignOut hides the account panel and the login information.
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    UserIcon = null;
                    _couponList = null;
                    if (CloudManagerment.CloudManager.SignOut())
                    {
                        IsLoginUMSVisual = Visibility.Collapsed;
                        IsShowLogin = Visibility.Collapsed;
                    }
                });

                //统计
                TracingUserAction.getInstence().CreateUMSActionToAnayticsLibrary(UMSEventAction.UMSSignOut, TracingUserAction._umsSuccessLab, false);
            }, "SignoutThread");

            // Checked on the calling thread right after the worker is queued, so the detail view
            // closes without waiting for sign-out to finish.
            if (IsShowDetail)
            {
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    OnBackCommand();
                });
            }
        }

        /// <summary>
        /// True from the start of a rename until the detail control is told it finished.
        /// </summary>
        public bool IsModifingNickName=false;
        /// <summary>
        /// 修改用户的昵称
        /// </summary>
        public void ModifyUserNickName()
        {
            FunctionInvoke.InvokeByThread(() =>
            {

                IsModifingNickName = true;
                // Only leading and trailing spaces are trimmed; a name made only of spaces is sent
                // as an empty string.
                _modUserName = _modUserName.Trim(' ');
                if (CloudManagerment.CloudManager.ModifyInfo(_modUserName))
                {
                    //统计
                    TracingUserAction.getInstence().CreateUMSActionToAnayticsLibrary(UMSEventAction.UMSModNickName, TracingUserAction._umsSuccessLab, false);
                    UserName = _modUserName;
                }
                else
                {
                    TracingFailAction(UMSEventAction.UMSModNickName);
                    // On failure the edit box reverts to the displayed name, and an error window
                    // shows LastErrors or the localised fallback.
                    ModUserName = UserName;
                    OpenErrorTipsWindow(AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_DetailView_ChangeNameFailed"));
                }
                // IsModifingNickName is cleared and ModifyNameComplete is called only when a
                // detail control exists.
                if (detailControl != null)
                {
                    IsModifingNickName = false;
                    FunctionInvoke.InvokeByMainThread(() =>
                    {
                        detailControl.ModifyNameComplete();
                    });
                }

            }, null);
        }

        /// <summary>
        /// 修改用户的头像
        /// </summary>
        public void ModifyUserAvatar()
        {
            // The dialog runs on the calling thread and accepts jpg, jpeg and png files.
            // Cancelling skips the upload entirely.
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = "image file(*.jpg,*.jpeg,*.png)|*.jpg;*.jpeg;*.png;";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FunctionInvoke.InvokeByThread(() =>
                {
                    IsUpdatingAvatar = true;
                    if (CloudManagerment.CloudManager.ModifyAvatar(fileDialog.FileName))
                    {
                        //统计
                        TracingUserAction.getInstence().CreateUMSActionToAnayticsLibrary(UMSEventAction.UMSModAvatar, TracingUserAction._umsSuccessLab, false);
                        FunctionInvoke.InvokeByMainThread(() =>
                        {
                            // The new icon is read from UserRealInfo.image after the upload; bytes
                            // that do not convert leave the old icon in place.
                            BitmapSource _sourece = ImageHelper.ConvertBytesToBitmapSource(CloudManager.UserRealInfo.image);
                            if (_sourece != null)
                            {
                                UserIcon = _sourece;
                            }
                        });
                    }
                    else
                    {
                        TracingFailAction(UMSEventAction.UMSModAvatar);
                        OpenErrorTipsWindow(AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_AlertView_UploadImageFailed"));
                    }
                    IsUpdatingAvatar = false;
                }, null);
            }
        }



        /// <summary>
        /// 打开修改密码窗口
        /// </summary>
        public void OpenModifyPasswdWindow(bool isSetPasswd = false)
        {
            // An unverified email blocks both modes and shows a verify-email prompt instead.
            if (!IsActive)//展示弹框提示 验证邮箱
            {
                ToolsHelperView.OpenConfirmWindow(
                AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_AlertView_VerifyEmail"),
                AndroidTransfer.Utilities.ButtonType.Ok, false);
                return;
            }
            ChildWindowModel model = new ChildWindowModel();
            // isSetPasswd chooses between the set-password and modify-password layouts of the same
            // control.
            SetPasswdViewType type = isSetPasswd ? SetPasswdViewType.SetPassword : SetPasswdViewType.ModifyPassword;
            var control = new SetPasswdControl(model, type);
            control.DataContext = this;
            model.ContentControl = control;
            ChildWindowManager.GetInstance().OpenNormalWindow(model, false);
        }

        /// <summary>
        /// 忘记密码
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public bool ForgetPasswd(string email)
        {
            // Runs synchronously on the caller's thread and reports whether the reset mail was
            // accepted. Failures are tracked with GetErrorMsg's text.
            if (CloudManagerment.CloudManager.ResetPwdBySendEmail(email))
            {
                //统计
                TracingUserAction.getInstence().CreateUMSActionToAnayticsLibrary(UMSEventAction.UMSForgetpassword, TracingUserAction._umsSuccessLab, false);
                return true;
            }
            TracingFailAction(UMSEventAction.UMSForgetpassword);
            return false;
        }

        /// <summary>
        /// 激活邮箱
        /// </summary>
        /// <returns></returns>
        public bool ActiveEmail()
        {
            // Resends activation for the current email. On success the one-shot timer starts
            // polling, which happens only while the detail view is open.
            LogMessager.WriteInfo("Active Email Mod：Active Original Email");
            if (CloudManagerment.CloudManager.ActiveEmail())
            {
                //统计
                TracingUserAction.getInstence().CreateUMSActionToAnayticsLibrary(UMSEventAction.UMSActiveEmailAdd, TracingUserAction._umsSuccessLab, false);
                StartUpdateTimer();

                ToolsHelperView.OpenConfirmWindow(AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_DetailInfo_SendMailSuccess"), ButtonType.Ok, false);
                return true;
            }
            TracingFailAction(UMSEventAction.UMSActiveEmailAdd);
            OpenErrorTipsWindow(AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_DetailView_VerifyFailed"));//展示弹框提示 验证邮箱      
            return false;
        }

        /// <summary>
        /// Changes the account email synchronously. On success the flags below are recomputed from
        /// the server's new email and activation polling starts.
        /// </summary>
        public bool ModfiyEmail(string email)
        {
            LogMessager.WriteInfo("Active Email Mod：Active Modifyed Email");
            if (CloudManagerment.CloudManager.ModifyEmail(email))
            {
                //统计
                TracingUserAction.getInstence().CreateUMSActionToAnayticsLibrary(UMSEventAction.UMSModEmail, TracingUserAction._umsSuccessLab, false);
                // If the server still reports the automatic-registration prefix, the flag is
                // cleared first and Email is set afterwards, so the setter mirrors the new address
                // into ModEmail. Otherwise Email is left as it was.
                IsSetEmail = CloudManagerment.CloudManager.UserRealInfo.LoginInfo.email.StartsWith("simple_automatic_register");
                if (IsSetEmail)
                {
                    IsSetEmail = false;
                    Email = email;
                }
                StartUpdateTimer();
                return true;
            }
            TracingFailAction(UMSEventAction.UMSModEmail);
            // Reassigning Email re-runs its setter, which copies it back into ModEmail unless
            // IsSetEmail is true and raises the change again.
            Email = Email;
            return false;
        }

        /// <summary>
        /// One-shot polling timer. StartUpdateTimer replaces it each time, and StopUpdateTimer
        /// detaches and disposes it.
        /// </summary>
        private System.Timers.Timer _autoUpdateTimer;

        private void StartUpdateTimer()
        {
            // Polling runs only while the detail view is open. OnBackCommand clears IsShowDetail,
            // which ends the chain at the next reschedule.
            if (!IsShowDetail)
                return;
            _autoUpdateTimer = new System.Timers.Timer(3000);
            _autoUpdateTimer.Elapsed += _autoUpdateTimer_Tick;
            // AutoReset false makes each timer fire once. UpdateInfo(true) starts a fresh one
            // while the email is still inactive, so polls repeat about every three seconds plus
            // the request time.
            _autoUpdateTimer.AutoReset = false;
            _autoUpdateTimer.Start();
        }

        private void StopUpdateTimer()
        {
            if (_autoUpdateTimer != null)
            {
                _autoUpdateTimer.Elapsed -= _autoUpdateTimer_Tick;
                _autoUpdateTimer.Stop();
                _autoUpdateTimer.Dispose();
            }
        }

        /// <summary>
        /// Elapsed arrives on a thread-pool thread. The timer is disposed first, so each tick leads
        /// to at most one activation refresh.
        /// </summary>
        private void _autoUpdateTimer_Tick(object sender, EventArgs e)
        {
            StopUpdateTimer();
            UpdateInfo(true);
        }

        /// <summary>
        /// True between OnOpenDetailCommand and OnBackCommand. It gates StartUpdateTimer and lets
        /// sign-out close the detail view.
        /// </summary>
        bool IsShowDetail = false;
        bool IsStopTimer = false;

        /// <summary>
        /// 更新用户信息
        /// </summary>
        public void UpdateInfo(bool isActiveEmail = false)
        {
            // A call made while a refresh runs returns at once without queuing, so an activation
            // tick that lands during a refresh does not reschedule itself.
            if (_isUpdateData)
            {
                return;
            }
            _isUpdateData = true;
            FunctionInvoke.InvokeByThread(() =>
            {
                // UpdateUserInfo runs synchronously here, so UserRealInfo below reflects the
                // latest server data or is null.
                CloudManagerment.CloudManager.UpdateUserInfo();
                if (CloudManagerment.CloudManager.UserRealInfo != null)
                {
                    UserInfo info = CloudManagerment.CloudManager.UserRealInfo;
                    // Activation mode touches only the email fields. Once is_active is true they
                    // are refreshed and polling stops; otherwise another three-second check is
                    // scheduled.
                    if (isActiveEmail)
                    {
                        if (info.LoginInfo.is_active)
                        {
                            Email = info.LoginInfo.email;
                            IsSetEmail = info.LoginInfo.email.StartsWith("simple_automatic_register");
                            IsActive = true;
                        }
                        else
                        {
                            StartUpdateTimer();
                        }
                    }
                    else
                    {
                        // Full refresh: the name, email flags and activation state are reloaded,
                        // and the avatar and linked services are rebuilt on the main thread.
                        UserName = info.LoginInfo.nickname;
                        IsSetEmail = info.LoginInfo.email.StartsWith("simple_automatic_register");
                        Email = info.LoginInfo.email;

                        // An email matching the deleted-account pattern signs out, clears the
                        // stored user info and UserRealInfo, then clears _isUpdateData before
                        // returning. Clearing that flag lets the sign-out worker's wait loop
                        // finish.
                        if (CheckAccoutValid(Email))//账号注销
                        {
                            OnSignOutCommand();
                            UMSConfigMamager.GetInstance().CleanUserInfo();
                            CloudManager.UserRealInfo = null;
                            _isUpdateData = false;
                            Email = "";
                            return;
                        }

                        IsActive = info.LoginInfo.is_active;

                        FunctionInvoke.InvokeByMainThread(() =>
                        {
                            LoadUserIcon(info.LoginInfo.avatar);
                            GetThirdServes(info);
                        });

                    }

                    // IsFirst and IsShowLogin are recomputed in both modes, since activation or a
                    // changed email can change ValidateIsFirst's answer.
                    FunctionInvoke.InvokeByMainThread(() =>
                    {
                        IsFirst = ValidateIsFirst();
                        IsShowLogin = IsFirst ? Visibility.Collapsed : Visibility.Visible;
                    });
                }
                else if (isActiveEmail)
                {
                    // A failed refresh in activation mode schedules another try instead of
                    // logging.
                    StartUpdateTimer();
                }
                else
                {
                    LogMessager.WriteInfo("UpdateInfo Failed UserRealInfo is NULL");
                }
                // Runs for every outcome except the deleted-account return, keeping IsVerifyEmail
                // in step with IsActive and IsSetEmail before the guard is released.
                IsVerifyEmail = IsActive;
                if (IsSetEmail)
                {
                    IsVerifyEmail = true;
                }
                _isUpdateData = false;
            }, "UMSUpdateInfoThread");
        }

        /// <summary>
        /// Returns true when the email looks like a deleted account. The unanchored pattern needs
        /// non-space text, then "-delete-", then five or more non-space characters:
        /// "a-delete-12345" matches, "a-delete-1234" does not. Null or empty returns false.
        /// </summary>
        private bool CheckAccoutValid(string email)
        {
            Regex r = new Regex("\\S+-delete-\\S{5,}");
            if (!string.IsNullOrEmpty(email))
            {
                if (r.IsMatch(email))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 创建工单
        /// </summary>
        public void OpenTicket()
        {
            // Only logs and tracks the outcome; nothing is shown to the user on failure.
            if (!CloudManagerment.CloudManager.OpenTicket())
            {
                TracingFailAction(UMSEventAction.OpenTicket);
                LogMessager.WriteInfo("OpenTicket Failed !");
            }
            else
            {
                //统计
                TracingUserAction.getInstence().CreateUMSActionToAnayticsLibrary(UMSEventAction.OpenTicket, TracingUserAction._umsSuccessLab, false);
            }
        }

        /// <summary>
        /// Stops a second third-party login from starting while one is being launched. It is
        /// cleared when ThirdpartyLogin returns on the pool thread.
        /// </summary>
        private bool _isHandler = false;
        /// <summary>
        /// 第三方登录
        /// </summary>
        /// <param name="cloudType"></param>
        public void LoginThirdCloud(string cloudType)
        {
            if (_isHandler)
                return;
            _isHandler = true;
            System.Threading.ThreadPool.QueueUserWorkItem((d) =>
            {
                // The result callback is registered before ThirdpartyLogin starts. A result of 0
                // loads the account, and any result re-enables the login button on the main
                // thread.
                CloudManagerment.CouldEventManager.RegisterLoginThridAction((ret, info) =>
                {
                    if (ret == 0)
                    {
                        LoadCloudInfo();
                    }
                    FunctionInvoke.InvokeByMainThread(() =>
                    {
                        IsLoginRun = false;
                        IsEnabledLoginBtn = true;
                    });
                }, true, ActiveLoading);
                CloudManagerment.CloudManager.ThirdpartyLogin(cloudType, true);
                _isHandler = false;
            });
        }

        /// <summary>
        /// Puts the login UI into its running state and brings the login window forward if one is
        /// open. LoginThirdCloud hands this method to the event manager along with its result
        /// callback.
        /// </summary>
        public void ActiveLoading()
        {
            FunctionInvoke.InvokeByMainThread( () =>
            {
                IsEnabledLoginBtn = false;
                this.SetErrorTips("", false);
                IsLoginRun = true;
                _loginWindow?.ActiveWindow();
            });
        }

        /// <summary>
        /// 加载用户头像
        /// </summary>
        /// <param name="avatarUrl"></param>
        private void LoadUserIcon(string avatarUrl)
        {
            // An empty URL sets the default head image at once. Otherwise the download runs on a
            // task, and a failed download or undecodable bytes leave the current icon unchanged.
            if (string.IsNullOrEmpty(avatarUrl))
            {
                UserIcon = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("CloudDefaultHead_Min")));
            }
            else
            {
                FunctionInvoke.InvokeByTaskFactory(() =>
                {
                    HttpReqNetClientExtend ext = new HttpReqNetClientExtend();
                    byte[] ret = ext.RequestHttpByteData(avatarUrl, 10000, "GET", "");
                    if (ret != null)
                    {
                        FunctionInvoke.InvokeByMainThread(() =>
                        {
                            BitmapSource _sourece = ImageHelper.ConvertBytesToBitmapSource(ret);
                            if (_sourece != null)
                            {
                                UserIcon = _sourece;
                            }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// 绑定第三方账户
        /// </summary>
        /// <param name="type"></param>
        public void BindAccout(string type, bool isUnBind = false)
        {
            FunctionInvoke.InvokeByThread(() =>
            {
                // Unbinding clears only the matching service name, and only when the server
                // reports success; an unrecognised type changes nothing.
                if (isUnBind)
                {
                    if (CloudManagerment.CloudManager.UnBindThirdAccount(type))
                    {
                        FunctionInvoke.InvokeByMainThread(() =>
                        {
                            if (type == "google")
                            {
                                GoogleService = "";
                            }
                            else if (type == "facebook")
                            {
                                FacebookService = "";
                            }
                            else if (type == "twitter")
                            {
                                TwitterService = "";
                            }
                        });
                    }
                }
                else
                {
                    // Accounts flagged by IsFirst cannot bind. They get a prompt instead, and the
                    // worker returns.
                    if (IsFirst)
                    {
                        ToolsHelperView.OpenConfirmWindow(
                            AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_DetailInfo_Verified_Info_Title"),
                            AndroidTransfer.Utilities.ButtonType.Ok, false);
                        return;
                    }
                    // The callback is registered before BindThirdAccount. A result of 0 reloads
                    // the whole account through LoadCloudInfo, -1 shows LastErrors when it is not
                    // empty, and other values are ignored.
                    CloudManagerment.CouldEventManager.RegisterLoginThridAction((ret, info) =>
                    {
                        if (ret == 0)
                        {
                            LoadCloudInfo();
                        }
                        else if (ret == -1)
                        {
                            string err = CloudManagerment.CloudManager.LastErrors;
                            if (!string.IsNullOrEmpty(err))
                            {
                                ToolsHelperView.OpenConfirmWindow(err,
                            AndroidTransfer.Utilities.ButtonType.Ok, false);
                            }
                        }
                    }, true);
                    CloudManagerment.CloudManager.BindThirdAccount(type, true);
                }
            }, "BindAccoutThread");
        }

        /// <summary>
        /// Works like CanExecuteSignUp but uses the login window's third-party sign-up check.
        /// </summary>
        private bool CanExecuteThirdSignUp(object obj)
        {
            return _loginWindow != null && _loginWindow.CheckCanThirdSignUp();
        }

        /// <summary>
        /// 注册第三方账户命令
        /// </summary>
        /// <param name="param"></param>
        private void OnCreateThirdAccountCommand(object param)
        {
            bool bFlag = false;
            if (!IsEnabledLoginBtn)
            {
                return;
            }

            // Applies the same local password-confirmation check as OnCreateAccountCommand before
            // anything is sent.
            if (!bFlag && RegPass != RegConfirmPass)
            {
                SetErrorTips(LanguageResManager.GetResourceValue("UMS_CreateNew_PasswordComfirmErrorTips"), true);
                return;
            }
            IsEnabledLoginBtn = false;
            IsLoginRun = true;
            FunctionInvoke.InvokeByThread(() =>
            {
                // Links thirdAccount to the entered email and password. Success follows the same
                // path as account creation, but neither outcome is tracked.
                if (CloudManagerment.CloudManager.OauthThirdAccount(thirdAccount, RegEmail, RegPass))
                {
                    FunctionInvoke.InvokeByMainThread(() =>
                    {
                        Email = RegEmail;
                        Pass = RegPass;
                        RegEmail = "";
                        RegPass = "";
                    });
                    LoadCloudInfo();
                }
                else
                {
                    SetErrorTips("", true);
                }
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    IsLoginRun = false;
                    IsEnabledLoginBtn = true;
                });
            }, "UMSThirdRegUserThread");
        }

        /// <summary>
        /// 管理账户命令
        /// </summary>
        public void OnOpenDetailCommand()
        {
            // A second open request is ignored while the detail view is shown.
            if (IsShowDetail) {
                return;
            }
            IsStopTimer = false;
            // The full refresh is queued before the detail control exists, so the view can appear
            // with the previous values until the worker finishes.
            UpdateInfo();
            var _controlCaches = ProgramCaches.getInstence();
            MainWindow mainwindow = _controlCaches.MainWindowObject;
            HomeMainViewModel viewModel = _controlCaches.MainWindowVM;
            detailControl = new calriVioUserInfoDetailControl();
            detailControl.DataContext = this;
            // Set before the view opens, so StartUpdateTimer and sign-out see the detail view as
            // shown.
            IsShowDetail = true;
            viewModel.SetTransferControlState(true);
            HintCorVisiblity = Visibility.Collapsed;
            UMSReportUseRecordManager.GetInstence().Record(Utilities.ControlViewEnum.UMSDetailInfoView);
            mainwindow.OpenTransferControlView(detailControl, false);

        }

        /// <summary>
        /// 获取错误描述
        /// </summary>
        /// <returns></returns>
        private string GetErrorMsg()
        {
            // Picks the message in this order: LastErrors if it has text, then the localised
            // resource whose key is LastErrorCode, then the generic registration error. For
            // example, an empty LastErrors with code "402" looks up resource "402" and uses the
            // generic text if that lookup is empty.
            string tips = "";
            if (string.IsNullOrEmpty(CloudManagerment.CloudManager.LastErrors))
            {
                if (CloudManagerment.CloudManager.LastErrorCode != null && !string.IsNullOrEmpty(CloudManagerment.CloudManager.LastErrorCode.ToString()))
                {
                    tips = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue(CloudManagerment.CloudManager.LastErrorCode.ToString());
                    if (string.IsNullOrEmpty(tips))
                    {
                        tips = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_Login_Registered_Exception");
                    }
                }
                else
                {
                    tips = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_Login_Registered_Exception");
                }
            }
            else
            {
                tips = CloudManagerment.CloudManager.LastErrors;
            }
            return tips;
        }

        /// <summary>
        /// 设置错误提示
        /// </summary>
        /// <param name="msg">错误提示信息</param>
        /// <param name="hasError">是否显示错误提示</param>
        private void SetErrorTips(string msg, bool hasError = true)
        {
            // hasError false only hides the line and keeps the old text. An empty message is
            // replaced by GetErrorMsg; the text is set on the main thread, while visibility is set
            // on the calling thread.
            if (hasError)
            {
                ErrorTipsVisual = Visibility.Visible;
                if (string.IsNullOrEmpty(msg))
                {
                    msg = GetErrorMsg();
                }
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    ErrorTips = msg;
                });
            }
            else
            {
                ErrorTipsVisual = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Seeds the nickname edit box: empty for a generated nickname, otherwise the displayed
        /// name. Any exception, such as when no account is loaded, leaves ModUserName as it was.
        /// </summary>
        internal void ResetModName()
        {
            try
            {
                ModUserName = CloudManager.UserRealInfo.LoginInfo.nickname.StartsWith("simple_automatic_register") ? "" : _userName;

            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Seeds the email edit box, leaving it empty while the account still uses an
        /// auto-registered address.
        /// </summary>
        internal void ResetModEmail()
        {
            ModEmail = IsSetEmail ? "" : _email;
        }

        /// <summary>
        /// Maps the three known service strings to display names. Any other string is returned
        /// unchanged, and null falls to the default case.
        /// </summary>
        private string GetDisplayServiceName(string service)
        {
            string serviceName = "";
            switch (service)
            {
                case "google":
                    serviceName = "Google";
                    break;
                case "facebook":
                    serviceName = "FaceBook";
                    break;
                case "twitter":
                    serviceName = "Twitter";
                    break;
                default:
                    serviceName = service;
                    break;
            }
            return serviceName;
        }

        /// <summary>
        /// Builds a centred TextBlock, at most 300 units wide, from a localised sentence with
        /// "XXXX" placeholders. The pieces between the placeholders become runs, with policy
        /// buttons inserted after the first and second pieces: "A XXXX B XXXX C" gives A, button 1,
        /// B, button 2, C. Empty pieces are dropped, so a leading placeholder shifts the text.
        /// Fewer than two pieces, or isCreateThird false, leave the TextBlock empty.
        /// </summary>
        private void CreateProtoclTextBtn(bool isCreateThird = false)
        {
            Third_PolicyTextBlock = new TextBlock();
            Third_PolicyTextBlock.MaxWidth = 300;
            Third_PolicyTextBlock.TextAlignment = TextAlignment.Center;
            Third_PolicyTextBlock.Foreground = AndroidTransfer.Utilities.LanguageResManager.GetBrushValue("ExplainFontColor");
            if (isCreateThird)
            {
                string msg = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_BindingView_BottomTitle");
                var stringSplits = msg.Split(new string[] { "XXXX" }, StringSplitOptions.RemoveEmptyEntries);
                if (stringSplits.Length >= 2)
                {
                    Run FeedBackContent = new Run();
                    FeedBackContent.Text = stringSplits[0];
                    Third_PolicyTextBlock.Inlines.Add(FeedBackContent);
                    FontButtonControl _UserPolicyButton = AndroidTransfer.Utilities.UITools.CreateReviewBtn("ViewFileBtnStyle");
                    _UserPolicyButton.ButtonText = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_BindingView_BottomTitle1");
                    _UserPolicyButton.Margin = new Thickness(0, 0, 0, -3);
                    // Button 1 passes index 1 and button 2 passes index 2 to OnOpenProtoclCommand.
                    _UserPolicyButton.Command = new RelayCommand((parms) => OnOpenProtoclCommand(1));
                    Third_PolicyTextBlock.Inlines.Add(_UserPolicyButton);
                    Run buyOnlineContent = new Run();
                    buyOnlineContent.Text = stringSplits[1];
                    Third_PolicyTextBlock.Inlines.Add(buyOnlineContent);
                    FontButtonControl _PrivacyPolicyButton = AndroidTransfer.Utilities.UITools.CreateReviewBtn("ViewFileBtnStyle");
                    _PrivacyPolicyButton.ButtonText = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_BindingView_BottomTitle2");
                    _PrivacyPolicyButton.Margin = new Thickness(0, 0, 0, -3);
                    _PrivacyPolicyButton.Command = new RelayCommand((parms) => OnOpenProtoclCommand(2));
                    Third_PolicyTextBlock.Inlines.Add(_PrivacyPolicyButton);
                    if (stringSplits.Length >= 3)
                    {
                        Run moneyBackContent = new Run();
                        moneyBackContent.Text = stringSplits[2];
                        Third_PolicyTextBlock.Inlines.Add(moneyBackContent);
                    }
                }
            }
            else
            {
                string msg = AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_BindingView_BottomTitle");
            }
        }

        private void OnOpenProtoclCommand(int index)
        {
        }

        /// <summary>
        /// 公用打开错误信息窗口
        /// </summary>
        /// <param name="defMsg">默认错误提示</param>
        public void OpenErrorTipsWindow(string defMsg)
        {
            // Prefers the server's LastErrors over the supplied default and shows it in a confirm
            // window with an OK button.
            string tips = CloudManager.LastErrors;
            if (string.IsNullOrEmpty(tips))
            {
                tips = defMsg;
            }

            ToolsHelperView.OpenConfirmWindow(
                tips,
            AndroidTransfer.Utilities.ButtonType.Ok, false);
        }

        /// <summary>
        /// 加载历史用户
        /// </summary>
        private void LoadHistoryUserInfo()
        {
            // Prefills the login form from the stored account. The saved password is decrypted
            // with AESManage only when one exists and IsRememberMe is true; otherwise Pass keeps
            // its current value.
            var info = CloudManager.UserRealInfo;
            if (info != null && info.LoginInfo != null)
            {
                Email = info.LoginInfo.email;
                if (!string.IsNullOrEmpty(info.Password) && IsRememberMe)
                {
                    Pass = AESManage.AESDecrypt(info.Password, true);
                }
            }
        }

        /// <summary>
        /// 自动注册
        /// </summary>
        /// <param name="key">注册码</param>
        public void AutoRegister(string key)
        {
            //验证key的有效性

            FunctionInvoke.InvokeByThread(() =>
            {
                // Checks the key and reads any stored RegToken, then decides two things: whether a
                // token still has to be obtained and stored, and whether the auto-registered
                // account should become the current user.
                var keyState = RegisterManage.CheckRegKey(key);
                // A quota above 1 sends "family", otherwise "personal"; for example, quota 1 gives
                // "personal" and quota 3 gives "family".
                int quota = RegisterManage.QuotaConvert(keyState.Quota);
                string regTokenKey = "RegToken";
                string regToken = ReadRegValue(regTokenKey);
                bool isUpdateUserData = true; bool isPushRegToken = true;
                // A stored token means registration was handled before. No new token is written,
                // and the coupon rule is applied with the stored token.
                if (!string.IsNullOrEmpty(regToken))//是否处理过自动注册和发送优惠券
                {
                    LogMessager.WriteInfo("regToken Aready Exist !");
                    isPushRegToken = false;
                    CouponVerify(keyState, regToken);
                }

                // An already loaded account is never replaced. If a token is also stored there is
                // nothing left to do; otherwise the server call still runs, only to obtain a
                // token.
                if (CloudManager.UserRealInfo != null && CloudManager.UserRealInfo.LoginInfo != null)
                {
                    isUpdateUserData = false;
                    LogMessager.WriteInfo("No AutoRegister");
                    if (!isPushRegToken)
                    {
                        return;
                    }
                }
                // The CPU ID from RegisterManage is sent together with the key and the quota
                // string.
                string mac = RegisterManage.GetComputerCpuID();
                string quotaStr = quota > 1 ? "family" : "personal";
                var ret = CloudManagerment.CloudManager.AutoRegister(key, mac, quotaStr);
                if (ret != null)
                {
                    if (isPushRegToken)
                    {
                        if (!string.IsNullOrEmpty(ret.token))//服务器注册记录 
                        {
                            // The token is written to the config file before the coupon check, so
                            // later runs take the stored-token path.
                            WriteRegConfig(regTokenKey, ret.token);
                            CouponVerify(keyState, ret.token);//发送优惠券
                        }
                        else
                        {
                            LogMessager.WriteInfo("LoginToken is Null !");
                        }
                    }

                    if (isUpdateUserData)
                    {
                        //统计
                        TracingUserAction.getInstence().CreateUMSActionToAnayticsLibrary(UMSEventAction.UMSAutoRegister, string.Format(TracingUserAction._umsAutoRegisterLab, key, quotaStr), false);
                        // SetLoginInfo runs first. Only if ValidateIsFirst then flags the account
                        // is it recorded locally, loaded into the view and announced with the
                        // hint; otherwise the result is just logged.
                        CloudManager.SetLoginInfo(ret);
                        if (ValidateIsFirst())
                        {
                            UMSConfigMamager.GetInstance().RecordUserInfo(CloudManager.UserRealInfo, true);
                            LoadCloudInfo();
                            FunctionInvoke.InvokeByMainThread(() =>
                            {
                                HintCorVisiblity = Visibility.Visible;
                            });
                        }
                        else
                        {
                            LogMessager.WriteInfo("AutoRegister ValidateIsFirst Failed");
                        }
                    }
                }
                else
                {
                    TracingFailAction(UMSEventAction.UMSAutoRegister);
                    string error = CloudManager.LastErrors;
                    LogMessager.WriteInfo("AutoRegister Failed:" + error);
                }
            }, "AutoRegisterThread");

        }

        /// <summary>
        /// 校验优惠券发送规则
        /// </summary>
        /// <param name="keyState"></param>
        /// <param name="token"></param>
        private void CouponVerify(ToolsHelper.AESManager.KeyState keyState, string token)
        {
            // Only keys with a Duration above 4 pass the token to TryGetCoupon: Duration 5 does,
            // Duration 4 does not.
            if (keyState.Duration > 4)//激活长度大于4
            {
                TryGetCoupon(token);
            }
        }

        /// <summary>
        /// 拉取优惠券 PullCoupon
        /// </summary>
        /// <param name="token"></param>
        private void GetGetCoupon(string token)
        {
            // The result is kept in _couponList, which sign-out clears. A null or empty list
            // counts as failure; it is tracked and LastErrors is logged.
            _couponList = CloudManagerment.CloudManager.GetCoupon(token);
            if (_couponList != null && _couponList.Count > 0)
            {
                FunctionInvoke.InvokeByMainThread(() =>
                {
                    IsExistCoupon = true;

                    //统计
                    TracingUserAction.getInstence().CreateUMSActionToAnayticsLibrary(UMSEventAction.UMSPullCoupon, TracingUserAction._umsSuccessLab, false);
                });
            }
            else
            {
                TracingFailAction(UMSEventAction.UMSPullCoupon);
                string error = CloudManagerment.CloudManager.LastErrors;
                LogMessager.WriteInfo("GetGetCoupon Failed:" + error);
            }
        }


        /// <summary>
        /// Coupons from the last GetGetCoupon call; set to null on sign-out.
        /// </summary>
        private List<CouponInfo> _couponList;

        /// <summary>
        /// Backing field for IsVerifyEmail; it stays true until an account load says otherwise.
        /// </summary>
        private bool _isVerifyEmail = true;
        /// <summary>
        /// 验证用户是否为新用户
        /// </summary>
        /// <returns></returns>
        private bool ValidateIsFirst()
        {
            // A loaded account is first-time when its email is not a deleted one and it either
            // still has the default password or uses an auto-registered email. A deleted account
            // instead clears UserRealInfo as a side effect and returns false, and later null
            // checks then see no account.
            bool ret = false;
            var userInfo = CloudManagerment.CloudManager.UserRealInfo;
            if (userInfo != null && userInfo.LoginInfo != null)
            {
                string email = userInfo.LoginInfo.email;
                bool isAutoAccount = userInfo.LoginInfo.email.StartsWith("simple_automatic_register");
                bool isNoSetPasswd = userInfo.LoginInfo.is_default_password;
                if (!CheckAccoutValid(email))
                {
                    if (isNoSetPasswd || isAutoAccount)
                        return true;
                }
                else
                {
                    CloudManagerment.CloudManager.UserRealInfo = null;
                    LogMessager.WriteInfo("User Account is Disabled");
                }
            }

            return ret;
        }

        /// <summary>
        /// 拉取优惠券 PullCoupon
        /// </summary>
        /// <param name="token"></param>
        public void TryGetCoupon(string token)
        {
        }
        /// <summary>
        /// Each call adds another handler to the language event. The handler rebuilds UserName from
        /// the server nickname, so the placeholder for generated names follows the new language;
        /// with no account or no login info it does nothing.
        /// </summary>
        public void UpdateLangAndTheme()
        {
            RadioNotification.getInstence().UpdateLanguageEvent += () =>
            {
                if (CloudManager.UserRealInfo != null)
                {
                    UserInfo CurrentUserInfo = CloudManager.UserRealInfo;
                    if (CurrentUserInfo.LoginInfo == null)
                        return;
                    string nickName = CurrentUserInfo.LoginInfo.nickname;
                    bool isSimpleUserName = nickName.StartsWith("simple_automatic_register");
                    UserName = isSimpleUserName ? AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_UnKnownName") : nickName;
                }
            };

        }

        /// <summary>
        /// Tracks a failed action, formatting GetErrorMsg's text and LastErrorCode into the fail
        /// label. Call it right after the failing CloudManager call, before another call changes
        /// those values.
        /// </summary>
        public void TracingFailAction(UMSEventAction eA)
        {
            string error = GetErrorMsg();
            TracingUserAction.getInstence().CreateUMSActionToAnayticsLibrary(eA, string.Format(TracingUserAction._umsFailLab, error, CloudManagerment.CloudManager.LastErrorCode), false);
        }

        /// <summary>
        /// 再次修改被占用的邮件
        /// </summary>
        /// <param name="modEmail"></param>
        public void EmailAreadyExist(string modEmail)
        {
            // A true result from the LoginCancel confirm window starts the switch; otherwise
            // nothing changes.
            if (ToolsHelperView.OpenConfirmWindow(
                    AndroidTransfer.Utilities.LanguageResManager.GetResourceValue("UMS_AlertView_ExistEmail_Title"),
                    AndroidTransfer.Utilities.ButtonType.LoginCancel, false))
            {
                // Leaves the detail view and remembers the current email and password. It then
                // opens the login window on the occupied address in replace-licence mode.
                OnBackCommand();
                _isReplaceLicence = true;
                _oldEmail = Email;
                string modPasswd = Pass;
                Email = modEmail;
                Pass = "";
                OpenLoginWindow();
                // If the flag is still true when OpenLoginWindow returns, no login succeeded and
                // the previous email and password are restored. A successful login has already
                // cleared the flag and loaded the new account. Both outcomes end with replace mode
                // off.
                if (_isReplaceLicence)
                {
                    Email = _oldEmail;
                    Pass = modPasswd;
                }
                _oldEmail = "";
                _isReplaceLicence = false;
            }
        }

        /// <summary>
        /// 读取注册码
        /// </summary>
        /// <returns>String</returns>
        public string ReadRegisterKey()
        {
            // Returns the decrypted RegisterKey from the plist config. It returns an empty string
            // when the file or key is absent, when the plist is not a dictionary, or when reading
            // or decrypting throws, which is logged.
            string regKey = "";
            try
            {
                if (System.IO.File.Exists(SoftwareInfo.CalrivioConfigPath))
                {
                    var map = PListReadWrite.readPlist(SoftwareInfo.CalrivioConfigPath) as Dictionary<string, object>;
                    if (map != null)
                    {
                        if (map.ContainsKey("RegisterKey"))
                        {
                            regKey = AESManager.BaseAES.DecryptData(map["RegisterKey"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("ReadRegisterKey Exception:" + ex.ToString());
            }
            return regKey;
        }

        /// <summary>
        /// Writes one key into the same config file that ReadRegValue and ReadRegisterKey read.
        /// </summary>
        private void WriteRegConfig(string key, string value)
        {
            CommonTools.WriteConfigValue(SoftwareInfo.CalrivioConfigPath, key, value);
        }

        /// <summary>
        /// Same lookup as ReadRegisterKey, but returns the stored value without decryption. The
        /// result is empty on any miss or exception.
        /// </summary>
        public string ReadRegValue(string key)
        {
            string regKey = "";
            try
            {
                if (System.IO.File.Exists(SoftwareInfo.CalrivioConfigPath))
                {
                    var map = PListReadWrite.readPlist(SoftwareInfo.CalrivioConfigPath) as Dictionary<string, object>;
                    if (map != null)
                    {
                        if (map.ContainsKey(key))
                        {
                            regKey = map[key].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo($"ReadRegValue key:{key} -- Exception:{ex.ToString()}");
            }
            return regKey;
        }
    }

}
