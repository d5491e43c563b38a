/*
 * Runs the code-behind of a WPF user-detail panel where the user edits a nickname, verifies or
 * changes an email, changes a password, binds or unbinds Google, Facebook or Twitter accounts and
 * changes the avatar; the actual work is handed to a UMSViewModel taken from DataContext. Tagged
 * buttons share one click handler that switches on the Tag string. Edits are shown by toggling
 * element visibility, and closing them calls ResetModName or ResetModEmail on the view model.
 * Email verification validates input on the UI thread, runs ActiveEmail on another thread and
 * posts UI updates back through FunctionInvoke.InvokeByMainThread.
 */
using AndroidTransfer.AttachBehavior.ValidationHelper;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.UMSControls.PopUpWindow;
using AndroidTransfer.ViewModel.calriVioUMSViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AndroidTransfer.View.ViewControl.UMSControls
{
    /// <summary>
    /// calriVioUserInfoDetailControl
    /// </summary>
    public partial class calriVioUserInfoDetailControl : UserControl, System.Windows.Markup.IComponentConnector
    {
        public calriVioUserInfoDetailControl()
        {
            InitializeComponent();
        }

        private void ImageBtnControl_Click_1(object sender, RoutedEventArgs e)
        {
            // Opens the nickname editor with its text selected, so typing replaces the current
            // name, and hides the read-only name.
            ModifyNickNameBorder.Visibility = Visibility.Visible;
            ModifyNameTB.SelectAll();
            NameTB.Visibility = Visibility.Hidden;
        }


        public void ModifyNameComplete()
        {
            var data = GetDataContext();
            // While the view model reports a nickname save in progress, the editor stays open, so
            // a background click cannot cancel the pending change.
            if (data != null && data.IsModifingNickName)
            {
                return;
            }

            ModifyNickNameBorder.Visibility = Visibility.Hidden;
            GetDataContext()?.ResetModName();
            // Restores the confirm button that FontButtonControl_Click_1 hid and disabled when the
            // name was submitted.
            ConfirmFontBtn.Visibility = Visibility.Visible;
            ConfirmFontBtn.IsEnabled = true;
            NameTB.Visibility = Visibility.Visible;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the background closes both the nickname edit and the email edit.
            ModifyNameComplete();
            ModifyEmailComplete();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter submits the nickname through the confirm-button path; null arguments are
                // passed because that handler never reads sender or e.
                FontButtonControl_Click_1(null, null);
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double height = e.NewSize.Height;
            double width = e.NewSize.Width;

            // Keeps MainBorder exactly the size of the control after each resize.
            MainBorder.Height = height;
            MainBorder.Width = width;
        }


        private void FontButtonControl_Click(object sender, RoutedEventArgs e)
        {
            UMSViewModel data = GetDataContext();

            if (data == null)
                return;

            // The Tag string picks the action; an untagged sender, a non-string Tag or an
            // unmatched string does nothing.
            object tag = (sender as FrameworkElement).Tag;
            if (tag == null)
                return;

            switch (tag as string)
            {
                case "Ft_ModPwd":
                    // The flag separates the Ft_ModPwd and Ft_ModSet tags; what it means is
                    // decided by the view model.
                    data.OpenModifyPasswdWindow(false);
                    break;
                case "Ft_ModSet":
                    data.OpenModifyPasswdWindow(true);
                    break;
                case "Ft_Google_Bind":
                    // Provider names are lowercase strings; the second argument is false to bind
                    // and true to unbind.
                    data.BindAccout("google", false);
                    break;
                case "Ft_Google_UnBind":
                    data.BindAccout("google", true);
                    break;
                case "Ft_Facebook_Bind":
                    data.BindAccout("facebook", false);
                    break;
                case "Ft_Facebook_UnBind":
                    data.BindAccout("facebook", true);
                    break;
                case "Ft_Twitter_Bind":
                    data.BindAccout("twitter", false);
                    break;
                case "Ft_Twitter_UnBind":
                    data.BindAccout("twitter", true);
                    break;
                case "Ft_VerifyEmail":
                    VerifyEmail();
                    break;
                case "Ft_ModifyEmail":
                    ModifyEmail();
                    break;
            }
        }

        private UMSViewModel GetDataContext()
        {
            UMSViewModel vm = null;
            // DataContext is a dependency property, so it is read inside InvokeByMainThread; the
            // lambda fills the captured local vm that is returned.
            FunctionInvoke.InvokeByMainThread(new Action(() =>
            {
                vm = this.DataContext as UMSViewModel;

            }));

            return vm;
        }

        private void UserAvatar_Click(object sender, RoutedEventArgs e)
        {
            UMSViewModel viewModel = DataContext as UMSViewModel;
            if (viewModel != null)
            {
                viewModel.ModifyUserAvatar();
            }
        }

        private void VerifyEmail()
        {
            var vm = GetDataContext();

            if (vm == null)
                return;

            EmailRule emailRule = new EmailRule();

            // With no stored email and no email-set flag there is nothing to verify, so the edit
            // is simply closed.
            if (string.IsNullOrEmpty(vm.Email) && !vm.IsSetEmail)
            {
                ModifyEmailComplete();
                return;
            }

            // The text box contents are checked, not vm.Email, so an empty box gives its own
            // message before format validation.
            string email = ModifyEmailTB.Text;

            if (string.IsNullOrEmpty(email))
            {
                ModifyEmailComplete();
                ToolsHelperView.OpenConfirmWindow(
                    LanguageResManager.GetResourceValue("UMS_DetailView_ChangeEmailIsEmpty"));
                return;
            }

            ValidationResult result = emailRule.Validate(email, null);

            if (!result.IsValid)
            {
                ModifyEmailComplete();
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("UMS_DetailView_ChangeEmailIsValid"));
                return;
            }
            // false disables the verify button and may show the loading indicator before the call;
            // the background code passes true to undo this afterwards.
            SetSendEmailLoading(false);
            // ActiveEmail runs off the UI thread; either result re-enables the button, and only
            // success also closes the email edit.
            FunctionInvoke.InvokeByThread(new Action(() =>
            {
                if (vm.ActiveEmail())
                {
                    SetSendEmailLoading(true);
                    SetSendEmailSuccess();
                }
                else
                {
                    SetSendEmailLoading(true);
                }
            }));
        }

        private void ModifyEmail()
        {
            ChildWindowModel childWindowModel = new ChildWindowModel();
            ChageEmailControl controls = new ChageEmailControl(childWindowModel);
            // The popup shares this control's view model, so changes made there show up here.
            controls.DataContext = this.DataContext;
            childWindowModel.ContentControl = controls;
            ChildWindowManager.GetInstance().OpenNormalWindow(childWindowModel);
        }

        private void EditEmailBtn_Click(object sender, RoutedEventArgs e)
        {
            var vm = GetDataContext();

            // When the view model's IsFirst is set, the verify button is enabled before the panel
            // opens.
            if (vm != null && vm.IsFirst)
            {
                Ft_Verify.IsEnabled = true;
            }

            // Swaps the email and verify buttons for the verification panel.
            Btn_Email.Visibility = Visibility.Hidden;
            Ft_Verify.Visibility = Visibility.Hidden;
            EmailVerifyPanel.Visibility = Visibility.Visible;
        }

        private void ModifyEmailTB_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void ModifyEmailTB_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void SetSendEmailSuccess()
        {
            FunctionInvoke.InvokeByMainThread(new Action(() =>
            {
                ModifyEmailComplete();
            }));
        }

        private void SetSendEmailLoading(bool isEnable)
        {
            FunctionInvoke.InvokeByMainThread(new Action(() =>
            {
                Ft_Verify.IsEnabled = isEnable;

                // The loading state is toggled only while the button shows the localized "verify
                // now" text; otherwise only its enabled state changes.
                if (Ft_Verify.ButtonText.Equals(LanguageResManager.GetResourceValue("UMS_DetailInfo_VerifyNow")))
                {
                    SetVerifyLoading(isEnable);
                }

            }));
        }

        private void SetVerifyLoading(bool isEnable)
        {
            // For example, false collapses the panel and shows the loading check box checked; true
            // shows the panel and collapses the check box.
            EmailVerifyPanel.Visibility = isEnable ? Visibility.Visible : Visibility.Collapsed;
            VerifyLoadCB.Visibility = isEnable ? Visibility.Collapsed : Visibility.Visible;
            VerifyLoadCB.IsChecked = !isEnable;
        }

        public void ModifyEmailComplete()
        {
            // Clears the pending email edit in the view model and shows the email button again,
            // which EditEmailBtn_Click had hidden.
            GetDataContext().ResetModEmail();
            Btn_Email.Visibility = Visibility.Visible;
        }

        private void FontButtonControl_Click_1(object sender, RoutedEventArgs e)
        {
            // An empty name shows a fixed message; a name failing UserNameRule shows the rule's
            // own error text.
            string nickName = ModifyNameTB.Text;
            if (string.IsNullOrEmpty(nickName))
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("UMS_DetailView_ChangeNameIsEmpty"));
                return;
            }

            UserNameRule userNameRule = new UserNameRule();
            ValidationResult result = userNameRule.Validate(nickName, null);
            if (!result.IsValid)
            {
                ToolsHelperView.OpenConfirmWindow(result.ErrorContent?.ToString());
                return;
            }

            if (!(DataContext is UMSViewModel viewModel)) return;
            // The button stays hidden and disabled until ModifyNameComplete restores it, which it
            // skips while IsModifingNickName is true.
            ConfirmFontBtn.IsEnabled = false;
            ConfirmFontBtn.Visibility = Visibility.Hidden;
            viewModel.ModifyUserNickName();
        }

        private void ModifyEmailTB_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Boolean values are compared as strings, so this branch runs only on the
            // true-to-false change, when the email text box is hidden.
            if (e.NewValue.ToString().ToLower().Equals("false") && e.OldValue.ToString().ToLower().Equals("true"))
            {
                Ft_Modify.Visibility = Visibility.Hidden;

                if (GetDataContext() != null)
                {
                    // The verify button comes back only when a view model is present.
                    Ft_Verify.Visibility = Visibility.Visible;
                }
            }
        }

        private void SaveSettingBtn_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
