using AndroidTransfer.ViewModel.iCloudViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.View.ViewControl.AndroidControl.BackupListControl
{
    public partial class BackupListUC : UserControl
    {
        private bool isiTunes;

        public BackupListUC(bool isiTunesBackup)
        {
            InitializeComponent();
            isiTunes = isiTunesBackup;

            // Subscribe for later language changes, then call the handler once to set the initial
            // texts.
            RadioNotification.getInstence().UpdateLanguageEvent += BackupListUC_UpdateLanguageEvent;
            BackupListUC_UpdateLanguageEvent();
        }

        private void BackupListUC_UpdateLanguageEvent()
        {
            this.P_NoData.Text = LanguageResManager.GetResourceValue(isiTunes ? "iTunesbackup_noData" : "iCloudbackup_noData");
            // At construction the DataContext may not yet be the iCloud view model. That is why
            // Loaded and the refresh button set this text as well.
            if(this.DataContext is iCloudDetailViewModel)
            {
                iCloudDetailViewModel iclouddetail = this.DataContext as iCloudDetailViewModel;              

                P_BackupNotSupport.Text = String.Format(LanguageResManager.GetResourceValue("iCloud_DownBackUp_ToolTip"), iclouddetail.icloudClient.IsOpenDoubleValidation ? "11.0" : "12.0");
            }
        }

        private bool _isLoaded = false;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree. This flag keeps
            // the list load to the first time only.
            if (_isLoaded)
                return;

            _isLoaded = true;
            if (DataContext is iTunesBackupViewModel viewModel)
            {
                viewModel.InitBackupList("", false);
            }

            if (DataContext is iCloudDetailViewModel)
            {
                iCloudDetailViewModel iclouddetail = this.DataContext as iCloudDetailViewModel;

                // The panel starts Collapsed in XAML and is shown only for the iCloud view model.
                this.P_BackupNotSupportPanel.Visibility = Visibility.Visible;
                P_BackupNotSupport.Text = String.Format(LanguageResManager.GetResourceValue("iCloud_DownBackUp_ToolTip"), iclouddetail.icloudClient.IsOpenDoubleValidation ? "11.0" : "12.0");
                iclouddetail.DownLoadiCloudBackupDatas();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if(this.DataContext is iCloudDetailViewModel)
            {
                iCloudDetailViewModel iclouddetail = this.DataContext as iCloudDetailViewModel;
                // Refreshing shows the panel again and resets its text before reloading the list.
                P_BackupNotSupportPanel.Visibility = Visibility.Visible;
                P_BackupNotSupport.Text = String.Format(LanguageResManager.GetResourceValue("iCloud_DownBackUp_ToolTip"), iclouddetail.icloudClient.IsOpenDoubleValidation ? "11.0" : "12.0");
                iclouddetail.RefreshBackupList();
            }
        }
    }
}
