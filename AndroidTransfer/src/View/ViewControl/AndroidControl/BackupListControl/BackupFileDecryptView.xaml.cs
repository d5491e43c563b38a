using System;
using System.Windows.Input;
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using CloudModernUI.Windows.Controls;
using AndroidTransfer.Model;

namespace AndroidTransfer.View.ViewControl.AndroidControl.BackupListControl
{
    /// <summary>
    /// BackupFileDecryptView.xaml 的交互逻辑
    /// </summary>
    public partial class BackupFileDecryptView : ModernWindow
    {
        private string _backupPath = "";

        private CrackParaModel currentCrackModel;
        public BackupFileDecryptView(CrackParaModel crackModel)
        {
            this.InitializeComponent();            

            if (crackModel != null)
            {
                currentCrackModel = crackModel;
                _backupPath = currentCrackModel.BackupPath;
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Stop any running unlock before closing so it does not carry on after the window is
            // gone.
            if (DataContext is BackupFileDecrytViewModel vm)
            {
                vm.StopUnlock();
            }

            Close();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(passwdBox_Text.Password))
            {
                // Read the password here on the UI thread, because PasswordBox cannot be read from
                // the worker thread.
                string pass = passwdBox_Text.Password;
                if (DataContext is BackupFileDecrytViewModel decrytVM)
                {
                    // A decrypt is already running, so a second click is ignored rather than
                    // starting another one.
                    if (decrytVM.IsUnlocking)
                        return;

                    // Decryption runs off the UI thread so the window stays responsive. As a
                    // background thread, it will not keep the process alive once the app exits.
                    new System.Threading.Thread(() =>
                       {
                           decrytVM.StartDecrypt(pass);
                       })
                    { Name = "ControlDecryptThread", IsBackground = true }.Start();
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is BackupFileDecrytViewModel viewmodel)
            {
                viewmodel.decryptControl = this;
            }

            passwdBox_Text.Focus();
        }


        private void passwdBox_Text_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is BackupFileDecrytViewModel viewmodel)
            {
                // Typing clears the previous error message.
                viewmodel.UnlockErrorText = string.Empty;
            }
        }

        private void LoadingImage_Loaded(object sender, RoutedEventArgs e)
        {
            var storyboard = new Storyboard();

            var animation = new DoubleAnimation
            {
                From = 0,
                To = 360,
            };

            Storyboard.SetTarget(animation, LoadingImage);
            // This path needs the Image's RenderTransform to be the RotateTransform declared in
            // the XAML.
            Storyboard.SetTargetProperty(animation, new System.Windows.PropertyPath("RenderTransform.Angle"));
            storyboard.RepeatBehavior = RepeatBehavior.Forever;
            storyboard.Children.Add(animation);

            storyboard.Begin(LoadingImage, true);
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // 全体のドラッグ移動
            if ((e.OriginalSource is Grid) && (e.LeftButton == MouseButtonState.Pressed))
            {
                DragMove();
            }
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window height follows its content plus 34, e.g. content 200 gives a window
            // height of 234.
            base.Height = e.NewSize.Height + 34;
        }
    }
}
