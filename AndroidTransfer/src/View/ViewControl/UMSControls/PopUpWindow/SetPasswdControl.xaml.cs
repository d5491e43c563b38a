/*
 * Code-behind for a password popup that either changes a password or, in FirstLogin mode, sets
 * one. Clicking Change checks the old, new and confirm fields with PasswordRule and requires the
 * two new entries to match. It then locks the controls and calls CloudManager.ModifyPasswd on a
 * worker thread. Success is logged to analytics, the view model's password flags are cleared and
 * refreshed on the main thread, and the popup closes. Failure is logged and shows the last server
 * error. Enter and Escape act as shortcuts for Change and Cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AndroidTransfer.AttachBehavior.ValidationHelper;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.calriVioUMSViewModel;
using CloudManagerment;
using ToolsHelper.GoogleTracing;

namespace AndroidTransfer.View.ViewControl.UMSControls.PopUpWindow
{
    /// <summary>
    /// SetPasswdControl.xaml 的交互逻辑
    /// </summary>
    public partial class SetPasswdControl : UserControl
    {
        private ChildWindowModel _childWindowModel;

        private SetPasswdViewType ViewType;

        public SetPasswdControl(ChildWindowModel windowModel, SetPasswdViewType viewType)
        {
            ViewType = viewType;
            _childWindowModel = windowModel;
            InitializeComponent();
            // Must run after InitializeComponent, because it changes the generated controls.
            InitSyle(viewType);
        }


        private void InitSyle(SetPasswdViewType viewType)
        {
            // FirstLogin hides the old-password box, relabels the title and button as setting a
            // password, and sets the height to 170.
            if (viewType == SetPasswdViewType.FirstLogin)
            {
                pwd_1.Visibility = Visibility.Collapsed;
                tbk_Title.Text = LanguageResManager.GetResourceValue("UMS_AlertView_SetPassword");
                btn_change.Content = LanguageResManager.GetResourceValue("UMS_AlertView_SetPassword");
                this.Height = 170;
            }
        }


        private void btn_change_Click(object sender, RoutedEventArgs e)
        {
            string oldPwd = pwd_1.Password;

            //先来埋点
            ToolsHelper.GoogleTracing.UMSEventAction uMSEventAction = ToolsHelper.GoogleTracing.UMSEventAction.ModifyPassword;
            // FirstLogin is reported as a different analytics event. A fixed literal replaces the
            // hidden old-password box, and it still goes through the same rule check.
            if (ViewType == SetPasswdViewType.FirstLogin)
            {
                uMSEventAction = ToolsHelper.GoogleTracing.UMSEventAction.FirstModifyPassword;
                oldPwd = "default_password_placeholder";
            }

            string newPwd = pwd_2.Password;
            string newPwd2 = pwd_3.Password;

            //检查密码有效性
            PasswordRule rule = new PasswordRule();
            // Checks old, new and confirm in that order. The first invalid field's message is
            // shown and the click stops there.
            var result = rule.Validate(oldPwd, null);
            if (!result.IsValid)
            {
                SetErrMsg(result.ErrorContent?.ToString());
                return;
            }
            result = rule.Validate(newPwd, null);
            if (!result.IsValid)
            {
                SetErrMsg(result.ErrorContent?.ToString());
                return;
            }

            //检查前后联系密码拼写是否正确
            result = rule.Validate(newPwd2, null);
            if (!result.IsValid)
            {
                SetErrMsg(result.ErrorContent?.ToString());
                return;
            }

            // Runs only after all three fields pass the rule, so a mismatch message never hides a
            // format error.
            if(!newPwd.Equals(newPwd2))
            {
                SetErrMsg(LanguageResManager.GetResourceValue("UMS_CreateNew_PasswordComfirmErrorTips"));
                return;
            }

            SetChangeLoading(false);

            FunctionInvoke.InvokeByThread(() =>
            {
                UMSViewModel vm = GetDataContext();

                // Runs on the worker thread. The view model was fetched first through the main
                // thread.
                bool bret = CloudManager.ModifyPasswd(oldPwd, newPwd);
                
                if (bret)
                {
                    TracingUserAction.getInstence().CreateUMSActionToAnayticsLibrary(uMSEventAction, TracingUserAction._umsSuccessLab);

                    //修改成功 再查询一次状态
                    if(vm !=null)
                    {
                        // The flags and UpdateInfo are changed on the main thread, and only when a
                        // view model was found. Close runs either way.
                        FunctionInvoke.InvokeByMainThread(() => 
                        {
                            vm.IsSetPassword = false;
                            CloudManager.UserRealInfo.LoginInfo.is_default_password = false;
                            vm.UpdateInfo();
                        });
                        
                    }

                    Close();
                }
                else
                {
                    // Failure is reported through the view model, so nothing is logged when the
                    // DataContext is not a UMSViewModel.
                    vm?.TracingFailAction(uMSEventAction);

                    string error_msg = CloudManagerment.CloudManager.LastErrors;
                    if(string.IsNullOrEmpty(error_msg))
                    {
                        error_msg = LanguageResManager.GetResourceValue("UMS_Login_Modfiy_Pwd_Failed");
                    }

                    SetErrMsg(error_msg);
                }
                // Restores the buttons and the close button after both success and failure.
                SetChangeLoading(true);
            });

        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
            
        }


        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Height = e.NewSize.Height + 40;
        }

        private void pwd_1_GotFocus(object sender, RoutedEventArgs e)
        {
            // While a request runs the button is disabled, so focusing the box leaves the current
            // error visible.
            if (btn_change.IsEnabled)
            {
                tbk_failed.Visibility = Visibility.Hidden;
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits only while Change is enabled, which blocks a second submit during a
            // request. The handler is called with null event args.
            if(e.Key == Key.Return && (e.KeyStates & KeyStates.Down) == KeyStates.Down)
            {
                if(btn_change.IsEnabled)
                {
                    btn_change_Click(btn_change, null);
                }
            }
            else if(e.Key == Key.Escape)
            {
                // Escape closes the popup even while a request is in progress.
                Close(); 
            }
        }

        #region private method
        private void Close()
        {
            FunctionInvoke.InvokeByMainThread(()=> 
            {
                _childWindowModel?.OnNormalWindowClosedEvent(true);
            });
            
        }

        private void SetErrMsg(string msg)
        {
            // Unlike the email popup's SetErrorMsg, this marshals to the main thread itself,
            // because it is also called from the worker.
            FunctionInvoke.InvokeByMainThread(()=> 
            {
                tbk_failed.Visibility = Visibility.Visible;
                tbk_failed.Text = msg;
            });
            
        }


        //设置loading转圈
        private void SetChangeLoading(bool isEnd)
        {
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

        //获取viewmodel
        private UMSViewModel GetDataContext()
        {
            UMSViewModel vm = null;

            FunctionInvoke.InvokeByMainThread(() =>
            {
                vm = this.DataContext as UMSViewModel;
            });

            return vm;
        }
        #endregion

    }
}
