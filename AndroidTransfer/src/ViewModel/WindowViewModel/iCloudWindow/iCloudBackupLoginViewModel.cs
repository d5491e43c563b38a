/*
 * Backs an iCloud account picker that shares its item collection with a ToAndroidDetailViewModel.
 * The constructor takes that view model's IOSDeviceCollection instance, and its ConnectSourceName
 * as the selection, so changes show in both places. A click on an account or on the add-account
 * entry is forwarded to the source view model. The list is then rearranged so the earlier
 * selection becomes an ordinary entry and the new one becomes SelectedID. Removal is left entirely
 * to the source view model.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.iCloudViewModel;
using ToolsHelper.SysLog;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace AndroidTransfer.ViewModel.WindowViewModel.iCloudWindow
{
    public class iCloudBackupLoginViewModel : ViewModelBase
    {
        private ObservableCollection<DeviceDataViewModel> _iosDeviceCollection = new ObservableCollection<DeviceDataViewModel>();
        public ObservableCollection<DeviceDataViewModel> ICloudIDCollection
        {
            get
            {
                return _iosDeviceCollection;
            }
            set
            {
                _iosDeviceCollection = value;
                OnPropertyChanged("ICloudIDCollection");
            }
        }

        private string _selectedID = "";
        public string SelectedID
        {
            get
            {
                return _selectedID;
            }
            set
            {
                _selectedID = value;
                OnPropertyChanged("SelectedID");
            }
        }

        public bool isNext = false;
        private ToAndroidDetailViewModel toAndroidVM;
        public iCloudBackupLoginViewModel(ToAndroidDetailViewModel toAndroidDetailVM)
        {
            toAndroidVM = toAndroidDetailVM;
            SelectedID = toAndroidDetailVM.ConnectSourceName;
            // This assigns the same collection instance, not a copy, so adds and removes here also
            // change the source view model's list.
            ICloudIDCollection = toAndroidDetailVM.IOSDeviceCollection;
        }

        public bool RemoveiCloudAccount(DeviceDataViewModel deviceData)
        {
            return toAndroidVM.RemoveiCloudAccount(deviceData);
        }

        /// <summary>
        /// Builds the list from the login cache, skipping the currently selected ID, then appends
        /// the add-account entry last. The click handlers rely on that entry staying at the end,
        /// since they insert at Count - 1. When the cache is null or empty, only a log line is
        /// written.
        /// </summary>
        private void InitICloudIDCollection()
        {
            Dictionary<string, iCloudDetailViewModel> iCloudLoginCache = ProgramCaches.getInstence().iCloudLoginCacheViewModel;
            if (iCloudLoginCache != null && iCloudLoginCache.Count > 0)
            {
                foreach (var pair in iCloudLoginCache)
                {
                    if (SelectedID != pair.Key.ToString())
                        ICloudIDCollection.Add(CreateModel(pair.Key.ToString()));
                }
                DeviceDataViewModel addCloud = new DeviceDataViewModel();
                addCloud.DeviceName = LanguageResManager.GetResourceValue("iCloud_addAccount");
                addCloud.MenuTypeEnum = MenuTabEnum.AddAccount;
                addCloud.ClickTabCommand = new RelayCommand((param) =>
                {
                    OnClickTabCommandMethod(addCloud);
                });
                ICloudIDCollection.Add(addCloud);
            }
            else
            {
                LogMessager.WriteInfo(string.Format("No find iCloud id."));
            }
        }

        private DeviceDataViewModel CreateModel(string id)
        {
            DeviceDataViewModel icloud = new DeviceDataViewModel();
            icloud.DeviceName = id;
            icloud.MenuTypeEnum = MenuTabEnum.iCloudAccount;
            // The command captures this exact instance, so a click passes the object that
            // OnClickTabCommandMethod later removes from the list.
            icloud.ClickTabCommand = new RelayCommand((param) =>
            {
                OnClickTabCommandMethod(icloud);
            });
            return icloud;
        }
        /// <summary>
        /// For an account, a same-named item in the source collection is forwarded after every item
        /// is deselected; otherwise the clicked entry itself is forwarded. The clicked entry is
        /// then removed and the old selection reinserted before the last entry. For example, [B, C,
        /// Add] with A selected and B clicked becomes [C, A, Add] with B selected.
        /// </summary>
        private void OnClickTabCommandMethod(DeviceDataViewModel icloud)
        {
            MenuTabEnum menuTypeEnum = icloud.MenuTypeEnum;
            switch (menuTypeEnum)
            {
                case MenuTabEnum.iCloudAccount:
                    {
                        var contact = toAndroidVM.IOSDeviceCollection.FirstOrDefault(p => p.DeviceName == icloud.DeviceName);
                        if (contact != null)
                        {
                            // ToList takes a snapshot, so IsSelected is cleared by iterating a
                            // separate list.
                            toAndroidVM.IOSDeviceCollection.ToList().ForEach(t => t.IsSelected = false);
                            toAndroidVM.OnClickTabCommandMethod(contact);
                        }
                        else
                        {
                            toAndroidVM.OnClickTabCommandMethod(icloud);
                        }
                        ICloudIDCollection.Remove(icloud);
                        ICloudIDCollection.Insert(ICloudIDCollection.Count - 1, CreateModel(SelectedID));
                        SelectedID = icloud.DeviceName;
                    }
                    break;
                case MenuTabEnum.AddAccount:
                    // A non-empty returned name means an account was added. The old selection is
                    // then reinserted before the add entry, and the new name becomes the
                    // selection.
                    string result = toAndroidVM.OnClickTabCommandMethod(icloud);
                    if (!string.IsNullOrEmpty(result))
                    {
                        ICloudIDCollection.Insert(ICloudIDCollection.Count - 1, CreateModel(SelectedID));
                        SelectedID = result;
                    }
                    break;
            }
        }
    }
}
