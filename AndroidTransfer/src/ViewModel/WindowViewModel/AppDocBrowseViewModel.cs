using System;
using System.Windows;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using IPhoneConnector;
using SyncLibrary;
using SyncLibrary.CPod;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    /// <summary>
    /// The window that browses one iPhone app's documents: opens the app's own file connection
    /// (house arrest) and shows its folders with the file manager (SystemViewModel).
    /// </summary>
    public class AppDocBrowseViewModel : ViewModelBase
    {
        private readonly ApplicationItemModel appItem;

        public AppDocBrowseViewModel(ApplicationItemModel appItem, string serialNo)
        {
            this.appItem = appItem;
            SerialNo = serialNo;
            IPod pod = CIPodManager.getInstence().GetCIPodByKey(serialNo);
            Version version;
            // From iOS 8.3 an app's container is opened at its Documents folder only.
            IsHighVersion = pod != null && Version.TryParse(pod.DeviceInfo.Version, out version) && version >= new Version(8, 3);
            FileSystemViewModel = new SystemViewModel(false, this, appItem.AppKey, appItem.AppName);
        }

        public string SerialNo { get; private set; }

        public bool IsHighVersion { get; private set; }

        /// <summary>Set by the window when it is loaded; the file manager's dialogs belong to it.</summary>
        public Window AppDocWindow { get; set; }

        public SystemViewModel FileSystemViewModel { get; private set; }

        private IPhone Phone
        {
            get
            {
                IPod pod = CIPodManager.getInstence().GetCIPodByKey(SerialNo);
                return pod?.FileSystem?.GetProvider() as IPhone;
            }
        }

        /// <summary>
        /// Opens the app's file connection and lists its top folder.
        /// </summary>
        public void LoadAppDocument()
        {
            FunctionInvoke.InvokeByThread(() =>
            {
                IPhone phone = Phone;
                if (phone == null || !phone.AppConnection(appItem.AppKey))
                {
                    LogMessager.WriteInfo("Open app documents failed: " + appItem.AppKey);
                    return;
                }
                FileSystemViewModel.InitRootFolder(appItem.AppKey);
            }, "ThreadLoadAppDocument");
        }

        /// <summary>
        /// Goes back from the app's files to the device's file system.
        /// </summary>
        public void CloseCurrentAppConnection()
        {
            Phone?.CloseAppConnection();
        }

        public void SetSwichAppDocViewShow(bool isGridView)
        {
            if (isGridView)
            {
                FileSystemViewModel.SwitchMediaViewToGrieViewMethod();
            }
            else
            {
                FileSystemViewModel.SwitchMediaViewToTileViewMethod();
            }
        }
    }
}
