/*
 * Shows the backup progress screen. The constructor fills ProgressControl with a progress view
 * loaded by pack URI from the current skin assembly, and falls back to the built-in CommonProgress
 * when loading fails. On Loaded the control registers itself with its BackupContentViewModel,
 * installs a BackupAnimationControl and only then starts the backup. Its public methods switch the
 * view to the completed panel and drive the progress view's wait animation. Cancel sets the view
 * model's cancel flag before stopping the backup.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl.Animation;
using AndroidTransfer.ViewModel.ControlViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AndroidTransfer.View.CustomControl
{
    /// <summary>
    /// BackupControl.xaml 的交互逻辑
    /// </summary>
    public partial class BackupControl : UserControl
    {
        private bool _isAnimation = false;

        public bool IsAnimation
        {
            get { return _isAnimation; }
            set { _isAnimation = value; }
        }


        /// <summary>
        /// Created in UserControl_Loaded; until then it is null and StopAnimationContorl does
        /// nothing.
        /// </summary>
        private BackupAnimationControl backupAnimationControl;

        public BackupControl()
        {
            InitializeComponent();

            InitSkinProgress();
        }

        private void InitSkinProgress()
        {
            // Relative pack URI built from SkinManager.CurrAssemblyName, so each skin assembly can
            // supply its own CommonProgress.xaml.
            string path = string.Format("/{0};component/View/CustomControl/ProgressControl/CommonProgress.xaml", SkinManager.CurrAssemblyName);
            object progressContent = null;
            // Any exception from LoadComponent is turned into null so that the fallback below is
            // used.
            try
            {
                progressContent = Application.LoadComponent(new Uri(path, UriKind.Relative));
            }
            catch (Exception)
            {
                progressContent = null;
            }

            if (progressContent == null)
            {
                ProgressControl.Content = new AndroidTransfer.View.CustomControl.ProgressControl.CommonProgress();
            }
            else
            {
                ProgressControl.Content = progressContent;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Assumes DataContext is a BackupContentViewModel; the cast result is used without a
            // null check.
            BackupContentViewModel viewModel = this.DataContext as BackupContentViewModel;
            // The view is handed to the view model before OnStartBackupDevice, so the view model
            // can already reach this control when the backup starts.
            viewModel.BackupControlView = this;

            backupAnimationControl = new BackupAnimationControl();
            this.animationControl.Content = backupAnimationControl;

            viewModel.OnStartBackupDevice();
        }

        public void StopAnimationContorl()
        {
            if (backupAnimationControl != null)
            {
                backupAnimationControl.TransitionToComplete();
                this.TransferInfoPanel.Visibility = Visibility.Hidden;
                this.TransferCompletePanel.Visibility = Visibility.Visible;
            }
        }

        public void StartWaitAnimation()
        {
            object control = this.ProgressControl.Content;
            if (control != null)
            {
                // The progress content is only known as object, so the method is found by name;
                // the content type must have a public parameterless StartWaitAnimation.
                System.Reflection.MethodInfo method = control.GetType().GetMethod("StartWaitAnimation");
                method.Invoke(control, null);
            }
        }

        public void StopWaitAnimation()
        {

            object control = this.ProgressControl.Content;
            if (control != null)
            {
                System.Reflection.MethodInfo method = control.GetType().GetMethod("StopWaitAnimation");
                method.Invoke(control, null);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            BackupContentViewModel viewModel = this.DataContext as BackupContentViewModel;
            // The cancel flag is already true by the time OnStopBackupDevice runs.
            viewModel._isCancel = true;
            viewModel.OnStopBackupDevice();
        }


    }
}
