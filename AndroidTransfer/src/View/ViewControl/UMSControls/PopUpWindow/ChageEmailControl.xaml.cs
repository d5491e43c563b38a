/*
 * Code-behind for a change-email popup hosted by a ChildWindowModel. Clicking Change validates the
 * address with EmailRule, locks the buttons and the host window's close button, and calls
 * UMSViewModel.ModfiyEmail on a worker thread. The result is applied on the main thread: success
 * swaps to the confirmation panel, and failure shows the server's last error or a localized
 * fallback. SetChangeLoading(true) restores the controls once the worker finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.AttachBehavior.ValidationHelper;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.calriVioUMSViewModel;


namespace AndroidTransfer.View.ViewControl.UMSControls.PopUpWindow
{
    /// <summary>
    /// ChageEmailControl.xaml 的交互逻辑
    /// </summary>
    public partial class ChageEmailControl : UserControl
    {
        private ChildWindowModel _childWindowModel;
        public ChageEmailControl(ChildWindowModel windowModel)
        {
            _childWindowModel = windowModel;
            InitializeComponent();
        }


        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the control 40 pixels taller than its content panel.
            this.Height = e.NewSize.Height + 40;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {

            Close();
        }

        private void btn_change_Click(object sender, RoutedEventArgs e)
        {
            string email  = tb_Email.Text;
            EmailRule rule = new EmailRule();
            // Validation failures stop here, before any locking or network work.
            var result = rule.Validate(email, null);
            if (!result.IsValid)
            {
                SetErrorMsg(result.ErrorContent?.ToString());
                return;
            }

            // false means loading: both buttons are disabled and the host's close button is
            // collapsed until the worker calls SetChangeLoading(true).
            SetChangeLoading(false);

            FunctionInvoke.InvokeByThread(() =>
            {
                // Runs on the worker thread, so the DataContext is read through GetDataContext,
                // which goes through the main thread.
                UMSViewModel vm = GetDataContext();
                if (vm != null)
                {

                    var bret = vm.ModfiyEmail(email);
                    FunctionInvoke.InvokeByMainThread(()=> {
                        if(bret)
                        {
                            //更改成功，显示邮箱已发送内容
                            this.Height = 150;
                            dp_Mod_End.Visibility = Visibility.Visible;
                            dp_Mod.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            string error_msg = CloudManagerment.CloudManager.LastErrors;
                            if (string.IsNullOrEmpty(error_msg))
                            {
                                error_msg = LanguageResManager.GetResourceValue("UMS_DetailView_ChangeEmailFailed");
                            }

                            SetErrorMsg(error_msg);

                            // Compares the error with fixed localized "email already taken" texts.
                            // On a match, EmailAreadyExist hands the address to the view model.
                            if (error_msg.Equals("The email has already been taken.") ||
                                error_msg.Equals("このemailがすでに使用されています。") ||
                                error_msg.Equals("email wurde übernommen.") ||
                                error_msg.Equals("Cette adresse email a été utilisée.") ||
                                error_msg.Equals("email ya se ha tomado.")
                                )
                            {
                                EmailAreadyExist(email);
                            }
                        }
                    });
                   
                }
                // Runs on the worker after the result is queued to the main thread, and also when
                // no view model was found.
                SetChangeLoading(true);
            });
        }

        private void Close()
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {
                _childWindowModel?.OnNormalWindowClosedEvent(true);
            });

           
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (tb != null)
            {
                // Clears the Tag, which the LostFocus handler uses for the empty-field hint text.
                tb.Tag = "";
            }

            SetErrorMsg("");
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null && string.IsNullOrEmpty(tb.Text))
            {
                // An empty box gets the localized empty-email hint as its Tag when focus leaves.
                tb.Tag = LanguageResManager.GetResourceValue("UMS_Login_EmailEmptyTips");
            }
        }

        private void SetErrorMsg(string msg)
        {
            tbk_failed.Text = msg;
        }

        /// <summary>
        /// Reads DataContext inside InvokeByMainThread and returns what the callback assigned. This
        /// lets worker-thread code reach the view model.
        /// </summary>
        private UMSViewModel GetDataContext()
        {
            UMSViewModel vm = null;

            FunctionInvoke.InvokeByMainThread(() =>
            {
                vm = this.DataContext as UMSViewModel;
            });

            return vm;
        }

        private void SetChangeLoading(bool isEnd)
        {
            // Dispatcher.Invoke makes the change on the UI thread whichever thread calls it. The
            // null-conditional skips it when there is no Application.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                btn_change.IsEnabled = isEnd;
                btn_cancel.IsEnabled = isEnd;

                if (_childWindowModel != null && _childWindowModel.BaswWindow != null)
                {
                    Visibility v = isEnd ? Visibility.Visible : Visibility.Collapsed;
                    _childWindowModel.BaswWindow.SetCloseBtnIsVisible(v);
                }
            });
        }

        private void EmailAreadyExist(string email)
        {
            UMSViewModel vm = GetDataContext();

            // Only acts when the view model's IsSetEmail is set. The popup is closed first, then
            // the view model gets the conflicting address.
            if (vm != null && vm.IsSetEmail)
            {
                Close();
                vm.EmailAreadyExist(email);
            }
        }
    }
}
