/*
 * On load, starts the backup when the data context is a BackupViewModel. A repeated Loaded event
 * does no harm, because StartBackup returns once a backup tool exists.
 */
using System.Windows;
using System.Windows.Controls;
using ElsaRo.ViewModel.ContentViewModel;

namespace ElsaRo.View.ContentViews
{
    public partial class BackupView : UserControl
    {
        public BackupView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is BackupViewModel)
            {
                (DataContext as BackupViewModel).StartBackup();
            }
        }
    }
}
