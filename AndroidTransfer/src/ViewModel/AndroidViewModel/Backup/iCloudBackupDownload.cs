/*
 * Declares an empty view-model class with no members of its own.
 */
using Microsoft.Win32;
using System.Windows.Media.Animation;

namespace AndroidTransfer.ViewModel.AndroidViewModel.Backup
{
    public class iCloudBackupDownload : ViewModelBase
    {
    }
}
