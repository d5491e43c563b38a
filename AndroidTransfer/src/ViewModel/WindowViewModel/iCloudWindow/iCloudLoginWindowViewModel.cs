/*
 * Drives the cloud account sign-in window. It checks the entered ID and password, tests the
 * network on a background task, and runs the client's security-checked login. That login can call
 * back into InputCodeEvent, which blocks on an AutoResetEvent until the window reports a code or
 * CancleOperation cancels. On success it builds account info, caches a detail view model under the
 * ID, starts its data load and closes the window; on failure it maps the result code to a
 * localized message. IsLogining and IsEnableInput change together so the inputs stay locked for
 * the whole attempt.
 */
using System;
using System.Linq;
using AndroidTransfer.ViewModel;
using System.Windows.Input;
using System.Windows;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Runtime.InteropServices;
using AndroidTransfer.View.WindowView.iCloudWindow;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.Model;
using AndroidTransfer.iCloud.Model;
using System.Drawing.Imaging;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.iCloudViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel;

namespace AndroidTransfer.ViewModel.WindowViewModel.iCloudWindow
{
    public class iCloudLoginWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Window this view model drives; the caller must assign it before LoginiCloud runs,
        /// because code entry calls its methods and events and success closes it.
        /// </summary>
        public iCloudLoginWindow icloudLoginWindow;
        /// <summary>
        /// Filled by GetLoginAccountInfo after a successful login and handed to the cached detail
        /// view model.
        /// </summary>
        public DeviceDataViewModel icloudAccount = null;
        /// <summary>
        /// The instance built here has no credentials; LoginiCloud replaces it with one built from
        /// AppID and Password on every attempt that reaches the network check.
        /// </summary>
        iCloud.iCloudClient icloudClient = new iCloud.iCloudClient();
        private string _appID = null;
        public string AppID
        {
            get
            {
                return _appID;
            }
            set
            {
                _appID = value;
                OnPropertyChanged("AppID");
            }
        }
        private string _password = null;
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }
        private bool _isEnableInput = true;
        public bool IsEnableInput
        {
            get
            {
                return _isEnableInput;
            }
            set
            {
                _isEnableInput = value;
                this.OnPropertyChanged("IsEnableInput");
            }
        }
        /// <summary>
        /// Re-entry guard: while true, LoginiCloud returns at once, so a second click cannot start
        /// a parallel attempt.
        /// </summary>
        private bool isLogining = false;
        public bool IsLogining
        {
            get { return isLogining; }
            set
            {
                isLogining = value;
                OnPropertyChanged("IsLogining");
            }
        }
        private ICommand _loginCommand;
        public ICommand LoginCommand
        {
            get
            {
                // Each read builds a new command whose action ignores its parameter and calls
                // LoginiCloud.
                return new RelayCommand(
                    (object param) =>
                    {
                        LoginiCloud();
                    }
                    );
            }
            set
            {
                _loginCommand = value;
            }
        }
        public void LoginiCloud()
        {
            if (IsLogining)
                return;
            // Input is locked before validation, so each early return below has to restore both
            // flags itself.
            IsLogining = true;
            IsEnableInput = false;
            if (string.IsNullOrEmpty(AppID) || string.IsNullOrEmpty(Password))
            {
                IsLogining = false;
                IsEnableInput = true;
                return;
            }
            // An ID that is already in the login cache gets a notice instead of a second login;
            // the success path below adds IDs to this same cache.
            if (ProgramCaches.getInstence().CheckiCloudLogined(AppID))
            {
                IsLogining = false;
                IsEnableInput = true;
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloud_Loginining_AccountLogined"), ButtonType.Ok, false, "", ImageType.Alert);
                return;
            }
            // The network check and the login run off the UI thread because SecurityCheckLogin can
            // block while InputCodeEvent waits for the user.
            FunctionInvoke.InvokeByTaskFactory(() =>
            {
                // When the probe fails, the flags are reset directly from this background task,
                // not through the main-thread reset at the end.
                if (!InternetCheckConnection("http://www.apple.com", 1, 0))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("iCloud Login: Unable to connect to apple server.");
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudLogin_View_Tips2"), ButtonType.Ok, false, "", ImageType.Alert);
                    IsEnableInput = true;
                    IsLogining = false;
                    return;
                }

                int result = -1;
                // The client is rebuilt with the current credentials, so the code callback and the
                // detail view model both use this instance.
                icloudClient = new iCloud.iCloudClient(AppID, Password);
                ToolsHelper.SysLog.LogMessager.WriteInfo("iCloud Login: Login.");
                // Zero means success; any other value selects a message below. InputCodeEvent is
                // passed in so the client can ask for a verification code partway through the
                // login.
                result = icloudClient.SecurityCheckLogin(InputCodeEvent);
                // After a cancellation, all result handling is skipped, including the final reset
                // of the flags and the dialog.
                if (!isCanceled)
                {
                    if (result == 0)
                    {
                        ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.iCloud, string.Format("{0} Login", SourceType.ToString()), "iCloud Login Success");
                        ToolsHelper.SysLog.LogMessager.WriteInfo("iCloud Login: Success.");
                        // Must run before the detail view model is built, because it creates the
                        // icloudAccount that the constructor receives.
                        GetLoginAccountInfo();

                        //保存双重认证信息。
                        if (!string.IsNullOrEmpty(icloudClient.icloudSecurityCode))
                            iOS9iCloud.iCloud9Login.getInstence().IsDoubleAuth = true;
                        else
                            iOS9iCloud.iCloud9Login.getInstence().IsDoubleAuth = false;

                        //保存登录页面
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Start get login account info.");
                        // Cached before loading starts, so the duplicate-ID check at the top of
                        // this method catches a repeat login at once.
                        iCloudDetailViewModel iCloudDetail = new iCloudDetailViewModel(icloudClient, icloudAccount);
                        ProgramCaches.getInstence().AddiCloudLoginCache(AppID, iCloudDetail);
                        // The cloud data loads on a separate task, so closing the window does not
                        // wait for it.
                        FunctionInvoke.InvokeByTaskFactory(() =>
                        {
                            iCloudDetail.LoadCloudData();
                        });

                        // Set before the close so that a later CancleOperation call does not mark
                        // this attempt as cancelled.
                        isLoginSuccess = true;
                        FunctionInvoke.InvokeByMainThread(() =>
                        {
                            icloudLoginWindow.Close();
                        });
                    }
                    else
                    {
                        ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.iCloud, string.Format("{0} Login", SourceType.ToString()), "iCloud Login Failed: " + result);
                        ToolsHelper.SysLog.LogMessager.WriteInfo("iCloud Login Reulst:" + result);
                        // Shows a link dialog whose URL key depends on the current culture. For
                        // example, "fr-FR" picks the fr key, and any culture not listed here, such
                        // as "it-IT", falls back to the en key.
                        if (result == 409)
                        {
                            string sign = "iCloud_DoubleCheck_Error";
                            string sign2 = "turnoff_iCloudLogin_error_en_url";
                            string ss = LanguageResManager.Culture;
                            if (ss == "ja-JP")
                            {
                                sign2 = "turnoff_iCloudLogin_error_jp_Url";
                            }
                            else if (ss == "fr-FR")
                            {
                                sign2 = "turnoff_iCloudLogin_error_fr_Url";
                            }
                            else if (ss == "de-DE")
                            {
                                sign2 = "turnoff_iCloudLogin_error_de_Url";
                            }
                            else if (ss == "es-MX")
                            {
                                sign2 = "turnoff_iCloudLogin_error_es_Url";
                            }
                            string txt = LanguageResManager.GetResourceValue(sign);
                            string url = LanguageResManager.GetResourceValue(sign2);
                            // No dialog is shown when the URL resource is null or empty.
                            if (!string.IsNullOrEmpty(url))
                            {
                                ToolsHelperView.OpenLinkConfirmWindow(txt, url);
                            }
                        }
                        else if (result == 423)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudLogin_View_Input_Toomany_ErrorCode"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                        else if (result == 403)
                        {
                            // This dialog offers an Unlock button; the unlock page opens only when
                            // the dialog returns true.
                            if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudLogin_View_Account_Locked"), ButtonType.Unlock, false, "", ImageType.Alert) == true)
                            {
                                ToolsHelperView.OpenWebPage(LanguageResManager.GetResourceValue("iCloudLogin_View_Unlock_Accuont_URL"));
                            }
                        }
                        else if (result == 420)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudLogin_View_Tips2"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                        else if (result == 412)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloud_id_4"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                        else if (result == 421 || result == 402)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudLogin_View_codeTips5"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                        else if (result == 401)
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloud_id_4"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                        else if (result == -3)
                        {
                        }
                        else if (result == -4)//输入频繁错误提示id
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudLogin_View_codeTips2"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                        else if (result == -5)//输入错误次数超过允许最大值id
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudLogin_View_codeTips3"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                        else if (result == -1)//HintMessage_LoginException
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("HintMessage_LoginException"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                        else
                        {
                            // Any code not matched above, for example 500, gets the same generic
                            // message as 401 and 412.
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloud_id_4"), ButtonType.Ok, false, "", ImageType.Alert);
                        }
                    }
                    // Runs after each attempt that was not cancelled, success or failure: it
                    // unlocks the inputs and closes any confirm dialog still held.
                    FunctionInvoke.InvokeByMainThread(() =>
                    {
                        IsLogining = false;
                        IsEnableInput = true;
                        if (confirmWindow != null)
                            confirmWindow.Close();
                    });
                }
            });
        }
        /// <summary>
        /// Win32 WinINet probe used to test reachability before the login starts.
        /// </summary>
        [DllImport("wininet.dll")]
        private extern static bool InternetCheckConnection(string lpszUrl, int dwFlags, int dwReserved);
        /// <summary>
        /// Builds the path of iCloudLogin.dat inside a Configue folder under the application data
        /// path, creating the folder if it is absent; the file itself is not created.
        /// </summary>
        private string GetLogsFilePath()
        {
            string savePath = Path.Combine(ToolsHelper.Tool.Tools.GetAPPDATAPath(), "Configue");
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }
            savePath = Path.Combine(savePath, "iCloudLogin.dat");
            return savePath;
        }

        /// <summary>
        /// Set only on successful login; CancleOperation reads it to decide whether there is
        /// anything left to cancel.
        /// </summary>
        public bool isLoginSuccess = false;
        private ConfirmWindow confirmWindow = null;
        /// <summary>
        /// Read by the login task after SecurityCheckLogin returns, to drop the result of a
        /// cancelled attempt.
        /// </summary>
        public bool isCanceled = false;
        /// <summary>
        /// 用户解决窗口
        /// </summary>
        /// <returns>True，用户解决；False，用户不解决</returns>
        public bool CancleOperation()
        {
            // After a successful login nothing changes. Otherwise the attempt is marked cancelled,
            // and if a code is being awaited the blocked login thread is released with inputCode
            // still empty. The held dialog reference is cleared in both cases, and the method
            // returns false on both paths.
            bool isreturn = false;
            if (isLoginSuccess)
            {
                isreturn = false;
            }
            else if (isreturn == false)
            {
                isCanceled = true;
                if (isInputtingCode)
                {
                    autoReset.Set();
                }
            }
            confirmWindow = null;
            return isreturn;
        }
        private void GetLoginAccountInfo()
        {
            // A new view model is created even if the account fetch fails, so the detail view
            // model always gets one with at least DeviceName set.
            icloudAccount = new DeviceDataViewModel();
            //获取名称和图标
            AccountModel account = icloudClient.GetiCloudAccountInfo();
            if (account == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get icloud account info failed.");
            }
            else
            {
                if (account.contacts != null && account.contacts.Count > 0)
                {
                    // Only the first contact's photo becomes the icon; a missing photo, an empty
                    // URL or a null download leaves DeviceIcon unset.
                    ContactsModel contacts = account.contacts.First();
                    if (contacts.photo != null && !string.IsNullOrEmpty(contacts.photo.url))
                    {
                        byte[] photoData = icloudClient.GetRequestiCloudData(contacts.photo.url);
                        if (photoData != null)
                        {
                            icloudAccount.DeviceIcon = photoData;
                        }
                    }
                }
            }
            icloudAccount.DeviceName = icloudClient.AppleID;
        }
        public ToAndroidSourceType SourceType = ToAndroidSourceType.iCloud;
        bool isInputtingCode = false;
        /// <summary>
        /// Starts unsignalled, so WaitOne in InputCodeEvent blocks until the finish handler or
        /// CancleOperation sets it; being auto-reset, each Set releases exactly one wait.
        /// </summary>
        AutoResetEvent autoReset = new AutoResetEvent(false);
        string inputCode = "";
        /// <summary>
        /// Callback for the client, run on the background login thread. It shows errorCode through
        /// LoginFailedTips, wires SendCodeEvent to the window so a resend request reaches the
        /// client, then returns the code the user typed, or "" on cancellation or when the window
        /// is no longer loaded.
        /// </summary>
        public string InputCodeEvent(string errorCode, Func<int, int> SendCodeEvent)
        {
            bool isReturn = false;
            // IsLoaded belongs to the window, so it is read through the main-thread invoker; an
            // unloaded window gets an empty code instead of a wait that nothing would end.
            FunctionInvoke.InvokeByMainThread(() =>
            {
                if (!icloudLoginWindow.IsLoaded)
                    isReturn = true;
            });
            if (isReturn == true)
                return "";
            isInputtingCode = true;
            inputCode = "";
            icloudLoginWindow.LoginFailedTips(errorCode);
            // The handler removes itself when it fires, so subscribing once per request does not
            // stack handlers across repeated code prompts.
            icloudLoginWindow.InputCodeFinishEvent += IcloudLoginWindow_InputCodeFinishEvent;
            icloudLoginWindow.SendCodeEvent += SendCodeEvent;
            icloudLoginWindow.SwitchToInputCode(true);
            // Blocks this login thread until a code is entered or the attempt is cancelled; after
            // a cancellation inputCode is still the "" set above.
            autoReset.WaitOne();
            // Detached after every wait so the next code request does not attach the client's
            // resend handler a second time.
            icloudLoginWindow.SendCodeEvent -= SendCodeEvent;
            isInputtingCode = false;
            return inputCode;
        }

        private void IcloudLoginWindow_InputCodeFinishEvent(string code)
        {
            // Unsubscribes first, then stores the code before the Set, so the waiting thread reads
            // the new value when it wakes.
            icloudLoginWindow.InputCodeFinishEvent -= IcloudLoginWindow_InputCodeFinishEvent;
            inputCode = code;
            autoReset.Set();
        }
    }
}
