/*
 * Lets the user enter a registration code and activate the software, switching between an input
 * panel (BorderActivity) and a result panel (BorderActivityTips) whose image spins while a check
 * runs. ActiveSoftwareDate first checks the code locally through RegisterManage.CheckRegKey. If
 * the key still needs activation, it registers it online on a separate thread. Every outcome after
 * the spinner starts ends in SetRegisterResult, which moves to the UI thread, stops the spinner
 * begun by SetRegWaiting and shows success or failure. On success it marks the software
 * registered, hides the main window's buy button and raises RegistCompleteEvent, while Loaded and
 * Unloaded keep ProgramCaches.OpenActivationView in step with the control.
 */
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.WindowViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using URLManager = AndroidTransfer.Utilities.URLManager;
using BrowserTool = AndroidTransfer.Utilities.BrowserTool;

namespace AndroidTransfer.View.ViewControl.BuyOptimize
{
    /// <summary>
    /// ActivationControl.xaml 的交互逻辑
    /// </summary>
    public partial class ActivationControl : UserControl
    {
        #region Variable Declaration

        /// <summary>
        /// Spinner begun in SetRegWaiting and stopped in SetRegisterResult; null means no spin is
        /// active, so a second result call skips the stop step.
        /// </summary>
        private Storyboard rotateStoryboard;

        #endregion

        #region Event Handle
        public delegate void RegistCompleteHandle();
        /// <summary>
        /// Raised from SetRegisterResult on the UI thread after a successful activation, and only
        /// when the main window and its view model are both cached in ProgramCaches.
        /// </summary>
        public event RegistCompleteHandle RegistCompleteEvent;
        #endregion
        #region Public Method

        public ActivationControl()
        {
            InitializeComponent();
        }

        private void txtRegisterKey_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        #endregion

        #region Private Method

        private void ActiveBtn_Click(object sender, RoutedEventArgs e)
        {
            ActiveSoftwareDate();
        }

        /// <summary>
        /// Runs on the UI thread from the button click. An empty code only records an analytics
        /// event and returns without touching the panels. Once SetRegWaiting has run, each path
        /// ends in a SetRegisterResult call, made either here or from the registration thread, and
        /// that call is what stops the spinner.
        /// </summary>
        private void ActiveSoftwareDate()
        {
            // Starts false and is set only inside the registration thread, so every analytics
            // message built on this thread reports false.
            bool isSuccess = false;
            // Trim lets a code with surrounding spaces through, and a code made only of whitespace
            // counts as empty.
            string regCode = this.txtRegisterKey.Text.Trim();
            if (string.IsNullOrEmpty(regCode))
            {
                string content = $"Registration code is empty";
                ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.Buy,
                    ToolsHelper.GoogleTracing.EventAction.Active, content);
                return;
            }
            BrowserTool.BrowserManager.SubmitUserBehiver("", "click to register");
            // An empty application base directory is treated as a failed registration before any
            // key check or spinner.
            string tempPath = AppDomain.CurrentDomain.BaseDirectory;
            if (string.IsNullOrEmpty(tempPath))
            {
                string content = $"{regCode} register result:{isSuccess}";
                ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.Buy,
                    ToolsHelper.GoogleTracing.EventAction.Active, content);
                SetRegisterResult(isSuccess, LanguageResManager.GetResourceValue("Register_failed_id"));
                return;
            }
            #region 修改注册方式
            SetRegWaiting();

            ToolsHelper.AESManager.KeyState keyState = AndroidTransfer.Utilities.RegisterManage.CheckRegKey(regCode);

            // An invalid key shows the incorrect-code tip. If the key also contains a dash and is
            // longer than 20 characters, for example a 29-character dashed code, the page that
            // GetIllegalCodeURL returns for it is opened as well.
            if (!keyState.Valid)
            {
                string tip = LanguageResManager.GetResourceValue("activate_error_discorrect");
                SetRegisterResult(false, tip);
                ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.Buy,
                    ToolsHelper.GoogleTracing.EventAction.Active, $"{regCode} register result:{isSuccess}");
                ToolsHelper.SysLog.LogMessager.WriteInfo("Licence Location Checking Error.");
                if(regCode.Contains("-")&&regCode.Length>20)
                    ToolsHelperView.OpenWebPage(URLManager.URLManagerHelper.GetInstance().GetIllegalCodeURL(regCode));
                return;
            }

            string promptString = "";
            // Activiate equal to 0 is the only value that leads to online registration; any other
            // value is tracked as an illegal code and fails.
            if (keyState.Activiate == 0)
            {
                //检测网络连接
                if (RegisterManage.VerifyInternetConnected())
                {
                    //异步
                    new System.Threading.Thread(() =>
                    {
                        // This body runs on a separate thread named WebRegisterThread so the
                        // network call does not hold the UI thread; its SetRegisterResult calls
                        // dispatch back to the UI. The code text is stored in SoftwareInfo before
                        // registering.
                        ToolsHelper.RegisterInfo.SoftwareInfo.RegCodeText = regCode;
                        int result = AndroidTransfer.Utilities.RegisterManage.WebRegisterProduct(keyState, regCode);
                        // A result of 0 means success; any other value fails and shows
                        // RegisterManage.ResultMessage as the tip.
                        if (result == 0)
                        {
                            isSuccess = true;
                        }
                        else
                        {
                            isSuccess = false;
                        }
                        ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.Buy,
                            ToolsHelper.GoogleTracing.EventAction.Active, $"{regCode} online register result:{isSuccess}");
                        ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister = isSuccess;
                        promptString = RegisterManage.ResultMessage;
                        if (isSuccess)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Register software success!");
                            SetRegisterResult(true, LanguageResManager.GetResourceValue("verification_success_id"));
                        }
                        else
                        {
                            SetRegisterResult(false, promptString);
                        }
                        // The DeviceLimited code also opens the page from GetIllegalCodeURL, after
                        // the failure tip has been set.
                        if (result == (int)AndroidTransfer.Utilities.RegisterManage.Errorcode.DeviceLimited)
                        {
                            ToolsHelperView.OpenWebPage(URLManager.URLManagerHelper.GetInstance().GetIllegalCodeURL(regCode));
                        }
                    }) { Name = "WebRegisterThread" }.Start();

                    // Returns at once; the outcome arrives later from the thread.
                    return;

                }
                else
                {
                    // With no internet connection the failure tip is shown; this branch has no
                    // return, but nothing follows the if/else, so the method ends here.
                    promptString = LanguageResManager.GetResourceValue("activate_error_disinternet");
                    ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.Buy,
                 ToolsHelper.GoogleTracing.EventAction.Active, promptString);
                    SetRegisterResult(false, promptString);

                }
            }
            else
            {
                ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.Buy,
                    ToolsHelper.GoogleTracing.EventAction.Active, $"{regCode} illegal register result:{isSuccess}");
                SetRegisterResult(isSuccess, LanguageResManager.GetResourceValue("Register_failed_id"));
                return;
            }
            #endregion
        }

        /// <summary>
        /// Can be called from the registration thread because all work goes through
        /// Application.Current.Dispatcher.Invoke, which blocks the caller until the UI update
        /// finishes. If Application.Current is null, nothing changes and the waiting panel and
        /// spinner stay.
        /// </summary>
        private void SetRegisterResult(bool isSuccess, string tips)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (rotateStoryboard != null)
                    {
                        // Stop works because SetRegWaiting began the storyboard as controllable on
                        // TipsImage; clearing the field makes a later call skip this step.
                        this.rotateStoryboard.Stop(this.TipsImage);
                        rotateStoryboard = null;
                    }
                      

                    BorderActivity.Visibility = Visibility.Collapsed;
                    BorderActivityTips.Visibility = Visibility.Visible;
                    TBActivityResult.Text = tips;
                    if (isSuccess)
                    {

                        ButtonRetry.Visibility = Visibility.Collapsed;
                        TipsImage.Source = LanguageResManager.GetImageSourceValue("BuyViewRegisterSuccessImg");
                        ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister = true;
                        //激活之后需要显示官网菜单
                        AndroidTransfer.Utilities.ActivityTool.ActivityHelp.getInstence().IsShowActivity = false;
                        var programCaches = AndroidTransfer.Utilities.ProgramCaches.getInstence();
                        MainWindow windowObject = programCaches.MainWindowObject;
                        HomeMainViewModel homeMainViewModel = programCaches.MainWindowVM;
                        // The buy button, RegistCompleteEvent and the success dialog all depend on
                        // both cached objects; if either is null, only the panel and the flags
                        // change.
                        if (windowObject != null && homeMainViewModel != null)
                        {
                            windowObject.BuyBtn.Visibility = Visibility.Collapsed;

                            //正在转移文件时点击购买不应该退出，应该等转移完成后退出
                            if (RegistCompleteEvent != null)
                            {
                                RegistCompleteEvent();
                            }
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("activate_success"), AndroidTransfer.Utilities.ButtonType.Ok, false,"",ImageType.Alert);
                        }
                    }
                    else
                    {
                        // On failure the retry button leads back to the input panel through
                        // tryRegBtn_Click.
                        ButtonRetry.Visibility = Visibility.Visible;
                        TipsImage.Source = LanguageResManager.GetImageSourceValue("BuyViewRegisterFailedImg");
                    }
                }));
            }
        }
        /// <summary>
        /// Must run on the UI thread. Each call builds a new storyboard that turns TipsImage from 0
        /// to 360 degrees once per second, repeating forever; the property path needs TipsImage's
        /// RenderTransform to have an Angle property. It is begun as controllable so
        /// SetRegisterResult can stop it, and FillBehavior.Stop lets the angle return to its base
        /// value after stopping.
        /// </summary>
        private void SetRegWaiting()
        {
            BorderActivity.Visibility = Visibility.Collapsed;
            BorderActivityTips.Visibility = Visibility.Visible;
            ButtonRetry.Visibility = Visibility.Collapsed;
            TipsImage.Source = LanguageResManager.GetImageSourceValue("BuyViewRegisterLoadingImg");
            TBActivityResult.Text = LanguageResManager.GetResourceValue("register_text_waiting");
            rotateStoryboard = new Storyboard();
            DoubleAnimation rotateAnimation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
            Storyboard.SetTarget(rotateAnimation, TipsImage);
            Storyboard.SetTargetProperty(rotateAnimation, new PropertyPath("RenderTransform.Angle"));
            rotateStoryboard.Children.Add(rotateAnimation);
            rotateStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            rotateStoryboard.FillBehavior = FillBehavior.Stop;
            rotateStoryboard.Begin(TipsImage, true);
        }

        /// <summary>
        /// Only swaps the panels back; the text box keeps the previous code.
        /// </summary>
        private void tryRegBtn_Click(object sender, RoutedEventArgs e)
        {
            BorderActivity.Visibility = Visibility.Visible;
            BorderActivityTips.Visibility = Visibility.Collapsed;
        }

        private void txtRegisterKey_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtRegisterKey.SelectAll();
        }
        /// <summary>
        /// 加载完成后，将激活窗体的状态设置为开启
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ProgramCaches.getInstence().OpenActivationView = true;
        }
        /// <summary>
        /// 控件移除后，将激活窗体的状态设置为关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ProgramCaches.getInstence().OpenActivationView = false;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }
        /// <summary>
        /// Each time the bound command's can-execute state is queried, the whole text box is
        /// overwritten with the clipboard text, stripped of line breaks, tabs and spaces and
        /// upper-cased, with the caret moved to the end. For example, ' ab12 cd34' followed by a
        /// line break becomes 'AB12CD34'. Empty clipboard text, or a sender that is not a TextBox,
        /// leaves the text as it is, and the event is marked handled in every case.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            string pasteText = Clipboard.GetText();
            TextBox tbText;
            if ((tbText = sender as TextBox) != null && !string.IsNullOrEmpty(pasteText))
            {
                //去空格
                pasteText = pasteText.Replace("\n", "");
                pasteText = pasteText.Replace("\r", "");
                pasteText = pasteText.Replace("\t", "");
                pasteText = pasteText.Replace(" ", "");
                tbText.Text = pasteText.ToUpper();
                tbText.CaretIndex = tbText.Text.Length;
            }
            e.Handled = true;
        }
        #endregion
    }
}
