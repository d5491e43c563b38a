/*
 * Runs a license activation panel that switches among entry, waiting, success and failure views.
 * Each view is set by a helper that runs on the application dispatcher, so these helpers can be
 * called from any thread. Clicking activate reads the trimmed key and checks it locally. A valid
 * key that is not yet activated is then registered online on a background thread, and the outcome
 * goes to the success or failure helper. The waiting view starts a rotation animation that
 * restarts itself on completion while isTransform is true. Success also updates shared
 * registration state and closes the view through the cached main window.
 */
using AndroidTransfer.Controls;
using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.Utilities;
using ToolsHelper.GoogleTracing;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ToolsHelper.SysLog;
using System;
using System.Threading;
using ToolsHelper;
using AESManager = ToolsHelper.AESManager;
using AndroidTransfer.Utilities.ActivityTool;
using AndroidTransfer.Utilities.URLManager;
using ToolsHelper.RegisterInfo;
using AndroidTransfer.ViewModel.WindowViewModel;

namespace AndroidTransfer.View.ViewControl
{
    /// <summary>
    /// BuyControl.xaml 的交互逻辑
    /// </summary>
    public partial class BuyControl : UserControl
    {
        /// <summary>
        /// Built lazily by StartRenderTransform and set back to null by StopRenderTransform, so the
        /// next start builds a fresh storyboard.
        /// </summary>
        Storyboard rotateStoryboard;

        /// <summary>
        /// Whether to activate software key
        /// </summary>
        public bool IsRegisterResult = false;
        /// <summary>
        /// SetRegPanel touches named XAML elements, so it must run after InitializeComponent has
        /// created them.
        /// </summary>
        public BuyControl()
        {
            InitializeComponent();
            SetRegPanel();
        }

        #region anyTrans register code

        /// <summary>
        /// Keeps LicenseBorder as wide as the control on every resize.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            LicenseBorder.Width = width;
            
        }

        /// <summary>
        /// Read by rotateStoryboard_Completed to decide whether to restart the spin. SetRegWaiting
        /// sets it to true and StopRenderTransform sets it to false.
        /// </summary>
        public bool isTransform=true;
        private void SetRegPanel()
        {
            if (App.Current != null)
            {
                // Invoke runs the body synchronously on the UI thread. When App.Current is null,
                // no panel changes at all.
                App.Current.Dispatcher.Invoke((Action)(() =>
                {
                    regSuccess.Visibility = Visibility.Collapsed;
                    regFailed.Visibility = Visibility.Collapsed;

                    regPanel.Visibility = Visibility.Visible;
                    regWait.Visibility = Visibility.Collapsed;
                }));
            }
        }
        /// <summary>
        /// Clearing on focus removes the hint text put there by TextBox_LostFocus, but it also
        /// wipes a key already typed. The button is enabled even while the box is empty.
        /// </summary>
        private void txtRegisterKey_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            txtRegisterKey.Foreground = LanguageResManager.GetBrushValue("RoutineFontColor");
            txt.Text = "";
            ActiveBtn.IsEnabled = true;
        }

        /// <summary>
        /// An empty box gets the localized example text back in the hint color, and activation is
        /// disabled so that text cannot be submitted.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtbox = sender as TextBox;
            if (string.IsNullOrEmpty(txtbox.Text))
            {
                txtRegisterKey.Foreground = LanguageResManager.GetBrushValue("ExplainFontColor");
                txtbox.Text = LanguageResManager.GetResourceValue("register_text_eg");
                ActiveBtn.IsEnabled = false;
            }
        }

        private void ActiveBtn_Click(object sender, RoutedEventArgs e)
        {
            ActiveSoftwareDate();
        }

        /// <summary>
        /// Returns from the failure view to the entry panel.
        /// </summary>
        private void tryRegBtn_Click(object sender, RoutedEventArgs e)
        {
            SetRegPanel();
        }

        /// <summary>
        /// Activate the Software
        /// </summary>
        private void ActiveSoftwareDate()
        {
            // Captured by the background thread's lambda. The synchronous failure paths always log
            // it as false.
            bool registerResult = false;
            // The waiting view is shown before any check, so every branch below must end in
            // SetRegSuccess or SetRegFailed to replace it.
            SetRegWaiting();
            string registerKey = txtRegisterKey.Text.Trim();
            if (!string.IsNullOrEmpty(registerKey))
            {
                // An empty base directory counts as a failure with the generic Register_failed_id
                // message.
                if (!string.IsNullOrEmpty(AppDomain.CurrentDomain.BaseDirectory))
                {
                    // The returned state decides the path: Valid gates everything, and Activiate
                    // picks online registration or rejection.
                    AESManager.KeyState keyState = RegisterManage.CheckRegKey(registerKey);
                    if (!keyState.Valid)
                    {
                        string registerError = LanguageResManager.GetResourceValue("activate_error_discorrect");
                        SetRegFailed(registerError);
                        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.RegisterActiveView,
                        EventAction.RegisterResult, string.Format("{0} register result:{1}",
                        registerKey, registerResult), false);
                        LogMessager.WriteInfo("Licence Location Checking Error.");
                        // Besides the error, a hyphenated key longer than 20 characters opens a
                        // page built from the key. For example, a 24-character key with hyphens
                        // opens it, while a 20-character one does not.
                        if (registerKey.Contains("-") && registerKey.Length > 20)
                        {
                            ToolsHelperView.OpenWebPage(URLManagerHelper.GetInstance().GetIllegalCodeURL(registerKey));
                        }
                        // Returns while the failure view is showing, skipping all online work.
                        return;
                    }
                    string promptString = "";
                    // Only an Activiate value of 0 goes online. Any other value is rejected with
                    // the Register_failed_id message.
                    if (keyState.Activiate == 0)
                    {
                        if (RegisterManage.VerifyInternetConnected())
                        {
                            // The web call runs off the UI thread so the spinner keeps turning. It
                            // writes the captured locals after ActiveSoftwareDate has already
                            // returned, and the view helpers marshal back to the UI thread
                            // themselves.
                            Thread web = new Thread(new ThreadStart(() =>
                            {
                                SoftwareInfo.RegCodeText = registerKey;
                                int registerResultType = RegisterManage.WebRegisterProduct(keyState, registerKey);
                                // Code 0 means success and every other code means failure. Code -2
                                // also opens an offer page after the failure view is shown.
                                if (registerResultType == 0)
                                {
                                    registerResult = true;
                                }
                                else
                                {
                                    registerResult = false;
                                }
                                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.RegisterActiveView,
                                EventAction.RegisterResult, string.Format("{0} online register result:{1}",
                                registerKey, registerResult), false);

                                // Shared registration state follows the online result here.
                                // SetRegSuccess sets it to true again on the UI thread.
                                SoftwareInfo.IsRegister = registerResult;
                                // Read from RegisterManage right after WebRegisterProduct returns,
                                // and shown as the failure text.
                                promptString = RegisterManage.ResultMessage;
                                if (registerResult)
                                {
                                    LogMessager.WriteInfo("Register software success!");
                                    SetRegSuccess();
                                }
                                else
                                {
                                    SetRegFailed(promptString);
                                }
                                if (registerResultType == -2)//光临特殊付款界面
                                {
                                    ToolsHelperView.OpenWebPage("https://www.vendor-site.example/landing/anytrans-official-xmas-offer.htm?" + registerKey);
                                }

                            }));
                            web.Name = "WebRegisterThread";
                            web.Start();
                        }
                        else
                        {
                            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.RegisterActiveView,
                        EventAction.RegisterResult, promptString, false);
                            // With no connection, the localized no-internet message replaces the
                            // empty prompt before the failure view is shown.
                            promptString = LanguageResManager.GetResourceValue("activate_error_disinternet");
                            SetRegFailed(promptString);
                        }
                    }
                    else
                    {
                        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.RegisterActiveView,
                        EventAction.RegisterResult, string.Format("{0} illegal register result:{1}",
                       registerKey, registerResult), false);
                        SetRegFailed(LanguageResManager.GetResourceValue("Register_failed_id"));
                    }
                }
                else
                {
                    TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.RegisterActiveView,
                        EventAction.RegisterResult, string.Format("{0} register result:{1}",
                        registerKey, registerResult), false);
                    SetRegFailed(LanguageResManager.GetResourceValue("Register_failed_id"));
                }
            }
            else
            {
                TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.RegisterActiveView,
                        EventAction.RegisterResult, "Registration code is empty", false);
                SetRegFailed(LanguageResManager.GetResourceValue("Register_failed_id"));
            }
        }

        /// <summary>
        /// Switches to the waiting view and starts the spinner. The flag is set right after
        /// starting, well before the first one-second Completed event reads it.
        /// </summary>
        private void SetRegWaiting()
        {
            if (App.Current != null)
            {
                App.Current.Dispatcher.Invoke((Action)(() =>
                {
                    StartRenderTransform();
                    isTransform = true;
                    LoadingImge.Visibility = Visibility.Visible;
                    regSuccess.Visibility = Visibility.Collapsed;
                    regFailed.Visibility = Visibility.Collapsed;

                    regPanel.Visibility = Visibility.Collapsed;
                    regWait.Visibility = Visibility.Visible;
                }));
            }
        }

        /// <summary>
        /// Shows the success view and marks the software registered in both SoftwareInfo and
        /// IsRegisterResult. The main window changes run only when both the cached window and view
        /// model exist.
        /// </summary>
        private void SetRegSuccess()
        {
            if (App.Current != null)
            {
                App.Current.Dispatcher.Invoke((Action)(() =>
                {
                    regSuccess.Visibility = Visibility.Visible;
                    regFailed.Visibility = Visibility.Collapsed;

                    regPanel.Visibility = Visibility.Collapsed;
                    regWait.Visibility = Visibility.Collapsed;

                    SoftwareInfo.IsRegister = true;
                    IsRegisterResult = true;
                    ActivityHelp.getInstence().IsShowActivity = false;//不显示banner
                    ProgramCaches cache = ProgramCaches.getInstence();
                    MainWindow win=cache.MainWindowObject;
                    HomeMainViewModel homevm = cache.MainWindowVM;
                    if(win!=null&& homevm!=null)
                    {
                        // Hides the main window's buy button, closes this transfer view, then
                        // shows the activation-success alert.
                        win.BuyBtn.Visibility = Visibility.Collapsed;
                        win.CloseTransferControlView(false,false);
                        ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("activate_success"), ButtonType.Ok, false, "", ImageType.Alert);
                    }
                }));
            }
        }


        /// <summary>
        /// The same message goes into the text and the tooltip, so the full text can be read even
        /// if the block cuts it off.
        /// </summary>
        private void SetRegFailed(string registerError)
        {
            if (App.Current != null)
            {
                App.Current.Dispatcher.Invoke((Action)(() =>
                {
                    regSuccess.Visibility = Visibility.Collapsed;
                    regFailed.Visibility = Visibility.Visible;

                    regPanel.Visibility = Visibility.Collapsed;
                    regWait.Visibility = Visibility.Collapsed;

                    regFailedTxt.Text = registerError;
                    regFailedTxt.ToolTip = registerError;
                }));
            }
        }
        #endregion

        /// <summary>
        /// Animates RenderTransform.Angle from 0 to 360 over one second, which needs LoadingImge's
        /// RenderTransform to expose an Angle property. With FillBehavior Stop, the angle snaps
        /// back at the end. Completed then calls this method again, which gives a continuous spin.
        /// </summary>
        public void StartRenderTransform()
        {
            if (rotateStoryboard == null)
            {
                rotateStoryboard = new Storyboard();

                DoubleAnimation rotateAnimation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));

                Storyboard.SetTarget(rotateAnimation, LoadingImge);
                Storyboard.SetTargetProperty(rotateAnimation, new PropertyPath("RenderTransform.Angle"));
                rotateStoryboard.Children.Add(rotateAnimation);
                rotateStoryboard.Completed += new EventHandler(rotateStoryboard_Completed);
                rotateStoryboard.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;
            }
            // SnapshotAndReplace swaps out any running copy. The true argument makes the
            // storyboard controllable, which Pause and Remove in StopRenderTransform depend on.
            LoadingImge.BeginStoryboard(rotateStoryboard, HandoffBehavior.SnapshotAndReplace, true);
        }
        /// <summary>
        /// Re-entry point of the spin loop. Once isTransform is false, the animation ends after its
        /// current turn.
        /// </summary>
        private void rotateStoryboard_Completed(object sender, EventArgs e)
        {
            if (isTransform)
            {
                StartRenderTransform();
            }
        }

        /// <summary>
        /// Clears the flag first, so a Completed event that fires later will not restart the spin.
        /// It then detaches the handler and drops the storyboard so StartRenderTransform builds a
        /// new one.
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
            System.GC.Collect();
        }


        /// <summary>
        /// Opens the purchase URL, then logs a purchase event labeled with the current culture's
        /// domain name.
        /// </summary>
        private void BuyBtn_Click(object sender, RoutedEventArgs e)
        {
            URLManagerHelper.GetInstance().OpenBuyURL(true);
            string area = LanguageResManager.GetCultureDomainName();
            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.RegisterActiveView, EventAction.GotoPurchase, area, false);

        }

        /// <summary>
        /// Closes the view through the cached main window, and does nothing if none is cached.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ProgramCaches cache = ProgramCaches.getInstence();
            if (cache.MainWindowObject != null)
                cache.MainWindowObject.CloseTransferControlView(false,false);
        }
        /// <summary>
        /// Hovering the activate button highlights the key box border; MouseLeave puts the normal
        /// brush back.
        /// </summary>
        private void ActiveBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            txtRegisterKey.BorderBrush = LanguageResManager.GetBrushValue("BuyViewActiveBtnOverBorderBrush");
        }

        private void ActiveBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            txtRegisterKey.BorderBrush = LanguageResManager.GetBrushValue("BuyViewRegBoxBorderBrush");
        }


        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Does the paste here instead of in Executed. It reads the clipboard text, removes line
        /// feeds, carriage returns, tabs and spaces, uppercases the rest, and replaces the whole
        /// box content. For example, " ab12-cd34\r\n" becomes "AB12-CD34", with the caret at the
        /// end.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            string txt = System.Windows.Clipboard.GetText();
            TextBox txtB = sender as TextBox;
          
            if (txtB != null)
            {
                // An empty clipboard leaves the box text unchanged.
                if (!string.IsNullOrEmpty(txt))
                {
                    txt = txt.Replace("\n", "");
                    txt = txt.Replace("\r", "");
                    txt = txt.Replace("\t", "");
                    txt = txt.Replace(" ", "");
                    txtB.Text = txt.ToUpper();
                    txtB.CaretIndex = txtB.Text.Length;
                }
            }
            // Marking the event handled stops it from routing further. CanExecute is never set, so
            // it stays false.
            e.Handled = true;
        }

       
    }
}
