/*
 * Lets the user type an activation key and register, switching among four panels: key entry,
 * waiting, success and failure. ActiveSoftwareDate checks the key locally with
 * RegisterManage.CheckRegKey. If the key is not yet activated and the machine is online, it
 * registers over the web on a background thread. Each panel switch goes through
 * Application.Current.Dispatcher.Invoke, so it runs on the UI thread even when called from that
 * worker. The waiting spinner is a storyboard that restarts itself on Completed while isTransform
 * is true, and StopRenderTransform ends that loop. Other handlers cover buying, cancelling,
 * language refresh and pasting a key.
 */
using AndroidTransfer.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using URLManager = AndroidTransfer.Utilities.URLManager;
using AndroidTransfer.Utilities.BrowserTool;
using System.Windows.Media.Effects;
using System.Threading;
using ToolsHelper.SysLog;
using ToolsHelper;
using ToolsHelper.GoogleTracing;
using ToolsHelper.RegisterInfo;

namespace AndroidTransfer.View.ViewControl.BuyOptimize.First
{
    /// <summary>
    /// Interaction logic for ActivityBuyControl.xaml
    /// </summary>
    public partial class ActivityBuyControl : UserControl
    {
        /// <summary>
        /// Starts on the key-entry panel, but SetRegPanel changes nothing when Application.Current
        /// is null.
        /// </summary>
        public ActivityBuyControl()
        {
            InitializeComponent();
            SetRegPanel();
        }

        /// <summary>
        /// Built lazily by StartRenderTransform and set back to null by StopRenderTransform, so the
        /// next start builds a fresh storyboard.
        /// </summary>
        private Storyboard rotateStoryboard;
        /// <summary>
        /// Set to true only in SetRegSuccess; nothing in this class sets it back to false.
        /// </summary>
        public bool IsRegisterResult = false;
        /// <summary>
        /// Read by rotateStoryboard_Completed to decide whether the spin runs another cycle.
        /// </summary>
        public bool isTransform = true;

        #region 激活界面消息处理
        private void ActiveBtn_Click(object sender, RoutedEventArgs e)
        {
            ActiveSoftwareDate();
        }

        /// <summary>
        /// Clears whatever the box holds, placeholder or a typed key, and enables the button even
        /// before anything is typed.
        /// </summary>
        private void txtRegisterKey_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox keyTextBox = sender as TextBox;
            this.txtRegisterKey.Foreground = LanguageResManager.GetBrushValue("RoutineFontColor");
            keyTextBox.Text = "";
            this.ActiveBtn.IsEnabled = true;
        }

        /// <summary>
        /// When the box is left empty, the localized "ActivityCode" placeholder comes back in the
        /// hint colour and the button is disabled again.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox keyTextBox = sender as TextBox;
            if (string.IsNullOrEmpty(keyTextBox.Text))
            {
                this.txtRegisterKey.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                keyTextBox.Text = LanguageResManager.GetResourceValue("ActivityCode");
                this.ActiveBtn.IsEnabled = false;
            }
        }
        #endregion

        /// <summary>
        /// 激活软件
        /// </summary>
        private void ActiveSoftwareDate()
        {
            // Only the worker thread assigns this, so the tracing messages on the synchronous
            // failure paths always report false.
            bool registerResult = false;
            // Stopping first discards any storyboard left from an earlier attempt, so
            // SetRegWaiting starts the spin from a newly built one.
            StopRenderTransform();

            this.SetRegWaiting();

            // Surrounding whitespace is trimmed; a key that is blank after trimming takes the
            // final else branch.
            string key = this.txtRegisterKey.Text.Trim();
            if (!string.IsNullOrEmpty(key))
            {
                BrowserManager.SubmitUserBehiver("notactivate", "click to register", "", "");
                string localPath = System.AppDomain.CurrentDomain.BaseDirectory;
                if (!string.IsNullOrEmpty(localPath))
                {
                    // Local check only; an invalid key shows the "activate_error_discorrect"
                    // failure and ends the method.
                    ToolsHelper.AESManager.KeyState keyState = RegisterManage.CheckRegKey(key);
                    if (!keyState.Valid)
                    {
                        string locInformation = LanguageResManager.GetResourceValue("activate_error_discorrect");
                        this.SetRegFailed(locInformation);
                        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.App, EventAction.Register, string.Format("{0} register result:{1}", key, registerResult), false);

                        LogMessager.WriteInfo("Licence Location Checking Error.");
                        // Example: a 25-character key with a hyphen also opens the illegal-code
                        // page, but a key of exactly 20 characters does not.
                        if (key.Contains("-") && key.Length > 20)
                        {
                            ToolsHelperView.OpenWebPage(URLManager.URLManagerHelper.GetInstance().GetIllegalCodeURL(key));
                        }

                        return;
                    }

                    string registerError = "";

                    // Only an Activiate value of 0 goes on to online registration; any other value
                    // fails with "Register_failed_id".
                    if (keyState.Activiate == 0)
                    {
                        if (RegisterManage.VerifyInternetConnected())
                        {
                            // ActiveSoftwareDate returns right after starting this thread, leaving
                            // the waiting panel up until the thread calls SetRegSuccess or
                            // SetRegFailed.
                            Thread thread = new Thread(new ThreadStart(delegate
                            {
                                SoftwareInfo.RegCodeText = key;
                                // A result of 0 is success; any other value is failure, and the
                                // message shown comes from RegisterManage.ResultMessage.
                                int result = RegisterManage.WebRegisterProduct(keyState, key);
                                if (result == 0)
                                {
                                    registerResult = true;
                                }
                                else
                                {
                                    registerResult = false;
                                }
                                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.App, EventAction.Register, string.Format("{0} online register result:{1}", key, registerResult), false);
                                // The shared registration flag is written on this worker thread
                                // before the UI is updated.
                                SoftwareInfo.IsRegister = registerResult;
                                registerError = RegisterManage.ResultMessage;
                                if (registerResult)
                                {
                                    LogMessager.WriteInfo("Register software success!");
                                    this.SetRegSuccess();
                                }
                                else
                                {
                                    this.SetRegFailed(registerError);
                                }

                                //提示到网站取code
                                if (result == -2)
                                {
                                    // -2 is also a non-zero result, so the failure panel is
                                    // already shown when this page opens.
                                    ToolsHelperView.OpenWebPage(URLManager.URLManagerHelper.GetInstance().GetIllegalCodeURL(key));
                                }
                            }))
                            {
                                Name = "WebRegisterThread"
                            };
                            thread.Start();
                        }
                        else
                        {
                            // Offline failures stay on the calling thread and never start the
                            // worker.
                            registerError = LanguageResManager.GetResourceValue("activate_error_disinternet");
                            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.App, EventAction.Register, registerError, false);
                            this.SetRegFailed(registerError);
                        }
                    }
                    else
                    {
                        //不合法的验证
                        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.App, EventAction.Register, string.Format("{0} illegal register result:{1}", key, registerResult), false);
                        this.SetRegFailed(LanguageResManager.GetResourceValue("Register_failed_id"));
                    }
                }
                else
                {
                    // An empty base directory fails with the same message as a rejected key.
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.App, EventAction.Register, string.Format("{0} register result:{1}", key, registerResult), false);
                    this.SetRegFailed(LanguageResManager.GetResourceValue("Register_failed_id"));
                }
            }
            else
            {
                ToolsHelper.GoogleTracing.TracingUserAction.getInstence().CreateActionToAnayticsLibrary(ToolsHelper.GoogleTracing.CategoryEnum.App, ToolsHelper.GoogleTracing.EventAction.Register, "Registration code is empty", false);
                this.SetRegFailed(LanguageResManager.GetResourceValue("Register_failed_id"));
            }
        }

        /// <summary>
        /// Invoke blocks until the panels are switched; without an Application the method returns
        /// and nothing changes.
        /// </summary>
        private void SetRegWaiting()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.StartRenderTransform();
                isTransform = true;
                this.LoadingImge.Visibility = System.Windows.Visibility.Visible;
                this.regSuccess.Visibility = System.Windows.Visibility.Collapsed;
                this.regFailed.Visibility = System.Windows.Visibility.Collapsed;
                this.regPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.regWait.Visibility = System.Windows.Visibility.Visible;
            }));
        }

        /// <summary>
        /// Besides the panel and both registration flags, it hides the main window's buy button and
        /// closes the transfer view, but only when both the main window and its view model are
        /// cached.
        /// </summary>
        private void SetRegSuccess()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.regSuccess.Visibility = System.Windows.Visibility.Visible;
                this.regFailed.Visibility = System.Windows.Visibility.Collapsed;
                this.regPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.regWait.Visibility = System.Windows.Visibility.Collapsed;
                SoftwareInfo.IsRegister = true;
                IsRegisterResult = true;

                ProgramCaches instence = ProgramCaches.getInstence();
                MainWindow mainWindow = instence.MainWindowObject;
                AndroidTransfer.ViewModel.WindowViewModel.HomeMainViewModel homeMainVM = instence.MainWindowVM;
                if (mainWindow != null && homeMainVM != null)
                {
                    mainWindow.BuyBtn.Visibility = System.Windows.Visibility.Collapsed;
                    mainWindow.CloseTransferControlView(false, false);
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("activate_success"), ButtonType.Ok, false, "", ImageType.Alert);
                }
            }));
        }

        /// <summary>
        /// Shows the failure panel with the given text, which may be a localized resource or the
        /// server message.
        /// </summary>
        private void SetRegFailed(string registerError)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.regSuccess.Visibility = System.Windows.Visibility.Collapsed;
                this.regFailed.Visibility = System.Windows.Visibility.Visible;
                this.regPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.regWait.Visibility = System.Windows.Visibility.Collapsed;
                this.regFailedTxt.Text = registerError;
            }));
        }

        /// <summary>
        /// 开始等待动画
        /// </summary>
        public void StartRenderTransform()
        {
            // One cycle turns LoadingImge from 0 to 360 degrees in 1 second. This needs its
            // RenderTransform to expose an Angle property. FillBehavior.Stop drops the angle back
            // after each cycle, and the Completed handler starts the next cycle, so the image
            // keeps spinning.
            if (rotateStoryboard == null)
            {
                rotateStoryboard = new Storyboard();

                DoubleAnimation doubleAnimation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
                Storyboard.SetTarget(doubleAnimation, LoadingImge);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("RenderTransform.Angle"));
                rotateStoryboard.Children.Add(doubleAnimation);
                rotateStoryboard.Completed += new EventHandler(rotateStoryboard_Completed);

                rotateStoryboard.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;
            }
            // The storyboard is begun as controllable, which the Pause and Remove calls in
            // StopRenderTransform need in order to act on it.
            LoadingImge.BeginStoryboard(rotateStoryboard, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Starts the next cycle only while isTransform is still true, so once the flag is cleared
        /// the spin ends after at most one more Completed.
        /// </summary>
        private void rotateStoryboard_Completed(object sender, EventArgs e)
        {
            if (isTransform)
            {
                StartRenderTransform();
            }
        }

        /// <summary>
        /// Clears isTransform first so a pending Completed cannot restart the spin. It then pauses
        /// the storyboard, detaches it from the image, unhooks the handler and drops it before
        /// hiding the image and forcing a collection.
        /// </summary>
        public void StopRenderTransform()
        {
            isTransform = false;
            if (rotateStoryboard != null)
            {
                rotateStoryboard.Pause();
                rotateStoryboard.Remove(LoadingImge);
                rotateStoryboard.Completed -= new EventHandler(rotateStoryboard_Completed);
                rotateStoryboard = new Storyboard();
                rotateStoryboard = null;
            }
            LoadingImge.Visibility = Visibility.Collapsed;
            GC.Collect();
        }

        /// <summary>
        /// Returns from the failure panel to key entry; the text box keeps its last contents.
        /// </summary>
        private void tryRegBtn_Click(object sender, RoutedEventArgs e)
        {
            this.SetRegPanel();
        }

        private void SetRegPanel()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.regSuccess.Visibility = System.Windows.Visibility.Collapsed;
                this.regFailed.Visibility = System.Windows.Visibility.Collapsed;
                this.regPanel.Visibility = System.Windows.Visibility.Visible;
                this.regWait.Visibility = System.Windows.Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Clears IsHomeActiveClick, which LincenseNowBtn_Click sets, then closes the view with
        /// CloseTransferControlView(true, false); the success path passes (false, false).
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            BrowserManager.SubmitUserBehiver("notactivate", "Click to close ad annoy AnyTrans for Android", "", "");

            ProgramCaches instence = ProgramCaches.getInstence();
            URLManager.URLManagerHelper.GetInstance().IsHomeActiveClick = false;
            if (instence.MainWindowObject != null)
            {
                instence.MainWindowObject.CloseTransferControlView(true, false);
            }
        }

        #region 语言刷新事件

        /// <summary>
        /// Applies the current colours once, then follows later language changes through
        /// RadioNotification.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BrowserManager.SubmitUserBehiver("notactivate", "Ad annoy test", "", "");
            ActiveBuyControl_UpdateLanguageEvent();
            RadioNotification.getInstence().UpdateLanguageEvent += new RadioNotification.UpdateLanguageHandler(ActiveBuyControl_UpdateLanguageEvent);
            BrowserManager.SubmitUserBehiver("notactivate", "Ad annoy", "", "");
        }

        /// <summary>
        /// Swaps which of the two runs gets the highlight brush, depending on whether the culture
        /// name contains "ar".
        /// </summary>
        private void ActiveBuyControl_UpdateLanguageEvent()
        {
            if (LanguageResManager.GetCultureDomainName().Contains("ar"))
            {
                RunText1.Foreground = LanguageResManager.GetBrushValue("ExploreBtnNormalBrush");
                RunText2.Foreground = LanguageResManager.GetBrushValue("RoutineFontColor");
            }
            else
            {
                RunText1.Foreground = LanguageResManager.GetBrushValue("RoutineFontColor");
                RunText2.Foreground = LanguageResManager.GetBrushValue("ExploreBtnNormalBrush");
            }
        }
        #endregion

        /// <summary>
        /// Sets IsHomeActiveClick before opening the browse window so the flag is in place while
        /// that call runs.
        /// </summary>
        private void LincenseNowBtn_Click(object sender, RoutedEventArgs e)
        {
            BrowserManager.SubmitUserBehiver("notactivate", "Click to buy AnyTrans for Android", "d", "");
            URLManager.URLManagerHelper.GetInstance().IsHomeActiveClick = true;
            BrowserManager.getInstence().OpenBrowseWindow();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        { }
        /// <summary>
        /// 进行粘贴code 操作后的
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Pasting runs here, not in Executed. Newlines, carriage returns, tabs and spaces are
            // stripped from the clipboard text, and the result, upper-cased, replaces the whole
            // box with the caret at the end. Example: " ab-cd\r\n" becomes "AB-CD". CanExecute is
            // never set, so the command is not executed.
            string str = Clipboard.GetText();
            TextBox tb;
            if ((tb = sender as TextBox) != null && !string.IsNullOrEmpty(str))
            {
                str = str.Replace("\n", "");
                str = str.Replace("\r", "");
                str = str.Replace("\t", "");
                str = str.Replace(" ", "");
                tb.Text = str.ToUpper();
                tb.CaretIndex = tb.Text.Length;
            }
            e.Handled = true;
        }
    }
}
