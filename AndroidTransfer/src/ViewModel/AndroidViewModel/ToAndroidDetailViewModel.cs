/*
 * LoadData fills the source and target lists, and every change of selection calls
 * CheckSelectAllState, which drives the Next button. Picking a source goes through
 * OnClickTabCommandMethod. Sources that aren't backups load their categories at once. Backup
 * sources first show a backup list (step 2). There, Next runs an AnalysisBackup whose categories
 * come back through CreateiCloudAndiTunesMenuItem. The next Next calls StartTransfer, which builds
 * the transfer view model for the source and opens it in a TransferingControl. analysedBackup,
 * analysisVM and icloudDetailVM are shared between these steps, so Next on the backup list must
 * come before the transfer of a backup.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AndroidTransfer.Model;
using AndroidTransfer.Model.BackupModel;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.View.ViewControl.AndroidControl.BackupListControl;
using AndroidTransfer.View.ViewControl.MergeClone;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel;
using AndroidTransfer.ViewModel.AndroidViewModel.Backup;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.iCloudViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using CommonModelLibrary.Model;
using ralviTo.ViewModel.iCloudViewModel;
using SyncLibrary;
using SyncLibrary.CPod;
using ToolsHelper.SysLog;

namespace AndroidTransfer.ViewModel.AndroidViewModel
{
    /// <summary>
    /// The Android Mover's middle step: the source (an iPhone, the iTunes library, an iTunes backup,
    /// an iCloud account or backup, another Android phone) and the target Android phone, the
    /// categories to move, and Next, which starts the transfer view model of that source in a
    /// TransferingControl.
    /// Steps: 1 pick the devices, 2 pick a backup (backup sources only), 3 pick the categories.
    /// </summary>
    public class ToAndroidDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// When null the backup-list animations are skipped and everything else still works.
        /// </summary>
        public ToAndroidDetailControl toAndroidDetailControl;
        /// <summary>
        /// Created the first time the iTunes backup list is shown and reused after that.
        /// </summary>
        public iTunesBackupViewModel itunesBackupVM;
        /// <summary>
        /// Reassigned from the program cache whenever iCloud categories or an iCloud backup list
        /// load; the iCloud transfer reads the one set last.
        /// </summary>
        public iCloudDetailViewModel icloudDetailVM;
        /// <summary>True while the device popup lists the Android phones, false for the sources.</summary>
        public bool isAndroidListSource = false;

        /// <summary>
        /// The account given at construction: preferred as the default source, and added to the
        /// account list while it is still signed in.
        /// </summary>
        private readonly DeviceDataViewModel cloudAccount;
        /// <summary>
        /// Set when Next leaves a backup list; StartTransfer passes it together with analysedBackup
        /// to BackupToAndroidViewModel.
        /// </summary>
        private AnalysisBackup analysisVM;
        private BackupDataModel analysedBackup;

        /// <summary>
        /// Default: an iPhone source with no preset account.
        /// </summary>
        public ToAndroidDetailViewModel() : this(ToAndroidSourceType.IOS, (DeviceDataViewModel)null)
        {
        }

        public ToAndroidDetailViewModel(ToAndroidSourceType sourceType, DeviceDataViewModel account)
        {
            _sourceType = sourceType;
            cloudAccount = account;
            // A device disconnect refreshes both device lists through the UI dispatcher, because
            // the collections are bound to the view; without a running Application nothing
            // happens.
            RadioNotification.getInstence().DisconnectAllDeviceEvent += (type, serial) => Application.Current?.Dispatcher.Invoke(() => LoadDevices());
        }

        #region Binding

        private ToAndroidSourceType _sourceType;
        public ToAndroidSourceType SourceType
        {
            get { return _sourceType; }
            set { _sourceType = value; this.OnPropertyChanged("SourceType"); }
        }

        public ObservableCollection<DeviceDataViewModel> IOSDeviceCollection { get; } = new ObservableCollection<DeviceDataViewModel>();

        public ObservableCollection<DeviceDataViewModel> AndroidDeviceCollection { get; } = new ObservableCollection<DeviceDataViewModel>();

        /// <summary>The categories that can be moved.</summary>
        public ObservableCollection<MenuItemModel> FileMenuList { get; } = new ObservableCollection<MenuItemModel>();

        private DeviceDataViewModel _selectedSource;
        public DeviceDataViewModel SelectedSourceDevice
        {
            get { return _selectedSource; }
            // Changing the source also refreshes ConnectSourceName and reevaluates Next.
            set { _selectedSource = value; this.OnPropertyChanged("SelectedSourceDevice"); this.OnPropertyChanged("ConnectSourceName"); CheckSelectAllState(); }
        }

        private DeviceDataViewModel _selectedAndroidDevice;
        public DeviceDataViewModel SelectedAndroidDevice
        {
            get { return _selectedAndroidDevice; }
            set { _selectedAndroidDevice = value; this.OnPropertyChanged("SelectedAndroidDevice"); CheckSelectAllState(); }
        }

        /// <summary>The name of the source: the iPhone, the iCloud account or the Android phone.</summary>
        public string ConnectSourceName
        {
            // Falls back to the preset account's name while no source is selected; null when
            // neither exists.
            get { return SelectedSourceDevice != null ? SelectedSourceDevice.DeviceName : cloudAccount?.DeviceName; }
        }

        private bool _nextBtnIsEnabled;
        public bool NextBtnIsEnabled
        {
            get { return _nextBtnIsEnabled; }
            set { _nextBtnIsEnabled = value; this.OnPropertyChanged("NextBtnIsEnabled"); }
        }

        /// <summary>
        /// Three states: false for none ticked, true for all, null for some.
        /// </summary>
        private bool? _isSelectAll = false;
        public bool? IsSelectAll
        {
            get { return _isSelectAll; }
            set { _isSelectAll = value; this.OnPropertyChanged("IsSelectAll"); }
        }

        /// <summary>Copies skip the items the target already holds.</summary>
        public bool IsDistinctSelect { get; set; } = true;

        /// <summary>
        /// 1 devices, 2 backup list, 3 categories; only backup sources pass step 2.
        /// </summary>
        private int _currentStep = 1;
        public int CurrentStep
        {
            get { return _currentStep; }
            private set { _currentStep = value; this.OnPropertyChanged("CurrentStep"); }
        }

        private bool _isBackupListView;
        public bool IsBackupListView
        {
            get { return _isBackupListView; }
            set { _isBackupListView = value; this.OnPropertyChanged("IsBackupListView"); }
        }

        private string _backupListConnectTitle;
        public string BackupListConnectTitle
        {
            get { return _backupListConnectTitle; }
            set { _backupListConnectTitle = value; this.OnPropertyChanged("BackupListConnectTitle"); }
        }

        /// <summary>
        /// Visible only for an iTunes backup source.
        /// </summary>
        private Visibility _selectOtherVisibility = Visibility.Collapsed;
        public Visibility SelectOtherVisibility
        {
            get { return _selectOtherVisibility; }
            set { _selectOtherVisibility = value; this.OnPropertyChanged("SelectOtherVisibility"); }
        }

        private double _clipRadius;
        public double ClipRadius
        {
            get { return _clipRadius; }
            set { _clipRadius = value; this.OnPropertyChanged("ClipRadius"); }
        }

        private Thickness _thicknessMenuItemBorder;
        public Thickness ThicknessMenuItemBorder
        {
            get { return _thicknessMenuItemBorder; }
            set { _thicknessMenuItemBorder = value; this.OnPropertyChanged("ThicknessMenuItemBorder"); }
        }

        public ICommand NextCommand
        {
            // Each read returns a new RelayCommand.
            get { return new RelayCommand(p => OnNextStepCommand()); }
        }

        public ICommand LastCommand
        {
            get { return new RelayCommand(p => OnLastStepCommand(true)); }
        }

        #endregion

        /// <summary>
        /// Called when the control is loaded: fills the source and target lists and the categories.
        /// </summary>
        public void LoadData()
        {
            LoadDevices();
            // Backup sources get their categories only after analysis, and later steps already
            // have theirs, so the list is filled only on step 1 for other sources.
            if (CurrentStep == 1 && !IsBackupSource)
            {
                LoadMenuItems();
            }
            CheckSelectAllState();
        }

        /// <summary>
        /// Called when the source type was changed (the control is loaded again for another mover button).
        /// </summary>
        public void ChangeSourceType(bool isReload)
        {
            // Clearing on reload keeps the categories of the previous source type from staying on
            // screen.
            if (isReload)
            {
                FileMenuList.Clear();
            }
            // A backup source shows its backup list on steps 1 and 2 and its categories from step
            // 3.
            IsBackupListView = IsBackupSource && CurrentStep < 3;
            SelectOtherVisibility = SourceType == ToAndroidSourceType.iTunesBackup ? Visibility.Visible : Visibility.Collapsed;
        }

        private bool IsBackupSource
        {
            get { return SourceType == ToAndroidSourceType.iTunesBackup || SourceType == ToAndroidSourceType.iCloudBackup; }
        }

        private void LoadDevices()
        {
            var tabVM = ProgramCaches.getInstence().MainWindowVM?.MenuTabControlVM;
            // Without the main window's tab view model there are no Android phones to list.
            List<DeviceDataViewModel> androids = tabVM != null ? tabVM.GetALLAndroidDeviceDataVM() : new List<DeviceDataViewModel>();
            // In an Android-to-Android move the current source phone is left out of the targets.
            // The source is reselected only at the end of this method, so this filter uses the
            // source from before the refresh.
            Fill(AndroidDeviceCollection, androids.Where(p => SourceType != ToAndroidSourceType.Android || p != SelectedSourceDevice));
            // A target that is still listed stays selected; otherwise the first eligible phone is
            // taken, or null when there is none.
            if (SelectedAndroidDevice == null || !AndroidDeviceCollection.Contains(SelectedAndroidDevice))
            {
                SelectedAndroidDevice = AndroidDeviceCollection.FirstOrDefault(p => SourceType != ToAndroidSourceType.Android || p != SelectedSourceDevice);
            }

            switch (SourceType)
            {
                case ToAndroidSourceType.IOS:
                    List<IPod> pods = CIPodManager.getInstence().GetAllCIPod() ?? new List<IPod>();
                    List<DeviceDataViewModel> known = IOSDeviceCollection.ToList();
                    // Pods that are still connected keep their existing view model, so their
                    // IsSelected state and the SelectedSourceDevice reference survive the refresh;
                    // new pods get new view models.
                    Fill(IOSDeviceCollection, pods.Select(p => known.FirstOrDefault(k => k._ipod == p) ?? new DeviceDataViewModel(p)));
                    break;
                case ToAndroidSourceType.Android:
                    // For an Android source every Android phone is offered as a source.
                    Fill(IOSDeviceCollection, androids);
                    break;
                case ToAndroidSourceType.iCloud:
                case ToAndroidSourceType.iCloudBackup:
                    // Starts from the accounts already listed and adds each cached sign-in by
                    // name, so an account appears only once.
                    List<DeviceDataViewModel> accounts = IOSDeviceCollection.ToList();
                    foreach (string name in ProgramCaches.getInstence().iCloudLoginCacheViewModel.Keys)
                    {
                        if (!accounts.Any(p => p.DeviceName == name))
                        {
                            accounts.Add(new DeviceDataViewModel { DeviceName = name, MenuTypeEnum = MenuTabEnum.iCloudAccount });
                        }
                    }
                    if (cloudAccount != null && !accounts.Any(p => p.DeviceName == cloudAccount.DeviceName))
                    {
                        accounts.Insert(0, cloudAccount);
                    }
                    // Only accounts still signed in are kept, so signing out elsewhere drops them
                    // on the next refresh.
                    Fill(IOSDeviceCollection, accounts.Where(p => ProgramCaches.getInstence().CheckiCloudLogined(p.DeviceName)));
                    break;
                default:
                    // iTunes and iTunes backup sources have no source device list.
                    IOSDeviceCollection.Clear();
                    break;
            }
            if (SelectedSourceDevice == null || !IOSDeviceCollection.Contains(SelectedSourceDevice))
            {
                // Prefers the preset account by name; without one, or when it is gone, the first
                // entry; null when the list is empty.
                SelectedSourceDevice = IOSDeviceCollection.FirstOrDefault(p => cloudAccount == null || p.DeviceName == cloudAccount.DeviceName) ?? IOSDeviceCollection.FirstOrDefault();
            }
        }

        /// <summary>
        /// Syncs the bound collection in place instead of replacing it, so views and selections of
        /// items that stay are kept. For example, target [A, B] with items [B, C] removes A and
        /// appends C, giving [B, C]. New items are appended at the end.
        /// </summary>
        private static void Fill(ObservableCollection<DeviceDataViewModel> target, IEnumerable<DeviceDataViewModel> items)
        {
            List<DeviceDataViewModel> list = items.ToList();
            foreach (DeviceDataViewModel gone in target.Where(p => !list.Contains(p)).ToList())
            {
                target.Remove(gone);
            }
            foreach (DeviceDataViewModel item in list.Where(p => !target.Contains(p)))
            {
                target.Add(item);
            }
        }

        /// <summary>
        /// The categories the source offers. Backups get theirs from the analysis (CreateiCloudAndiTunesMenuItem).
        /// </summary>
        private void LoadMenuItems()
        {
            // Sources without a case here (iTunes and the backups) end with an empty list, which
            // clears the shown categories.
            List<MenuItemModel> items = new List<MenuItemModel>();
            switch (SourceType)
            {
                case ToAndroidSourceType.IOS:
                    if (SelectedSourceDevice?._ipod != null)
                    {
                        items = new DeviceMenuManager().CreateMenuItems(SelectedSourceDevice._ipod, true);
                    }
                    break;
                case ToAndroidSourceType.Android:
                    // An Android source's categories come from that phone's own detail view model,
                    // found by serial number.
                    ARDetailBaseControlViewModel sourceVM = SelectedSourceDevice?._arDevice == null ? null
                        : ProgramCaches.getInstence().MainWindowVM?.GetAndroidDetailManageViewModel(SelectedSourceDevice._arDevice.SerialNumber);
                    if (sourceVM != null)
                    {
                        items = sourceVM.GetARDeviceMenuList();
                    }
                    break;
                case ToAndroidSourceType.iCloud:
                    icloudDetailVM = CurrentCloudVM();
                    if (icloudDetailVM != null)
                    {
                        // The iCloud page content is built only while its menu list is still
                        // empty; later loads reuse the list.
                        if (icloudDetailVM.iCloudMenuList.Count == 0)
                        {
                            icloudDetailVM.InitiCloudPageContent();
                        }
                        icloudDetailVM.toAndroidDetailView = this;
                        items = icloudDetailVM.iCloudMenuList;
                    }
                    break;
            }
            // The items passed are the source's own objects (for iCloud, iCloudMenuList itself),
            // so the ticks set below change them too.
            CreateiCloudAndiTunesMenuItem(items);
        }

        private iCloudDetailViewModel CurrentCloudVM()
        {
            // With no source name the cache is asked for "".
            return ProgramCaches.getInstence().GetiCloudDetailViewModel(ConnectSourceName ?? "");
        }

        /// <summary>
        /// Shows the categories to pick from (all ticked).
        /// </summary>
        public void CreateiCloudAndiTunesMenuItem(List<MenuItemModel> menuItems)
        {
            FileMenuList.Clear();
            if (menuItems != null)
            {
                foreach (MenuItemModel item in menuItems)
                {
                    // Items showing the iCloud marker or marked IsOfficialShow start unticked; all
                    // others start ticked.
                    item.IsSelected = item.IcloudVisibiliy != Visibility.Visible && !item.IsOfficialShow;
                    FileMenuList.Add(item);
                }
            }
            CheckSelectAllState();
        }

        public void SelectChild(bool isChecked)
        {
            foreach (MenuItemModel item in FileMenuList)
            {
                // The same rule applies on select-all: marked items are never ticked here.
                item.IsSelected = isChecked && item.IcloudVisibiliy != Visibility.Visible && !item.IsOfficialShow;
            }
            CheckSelectAllState();
        }

        /// <summary>
        /// Updates the select-all box from the categories and whether Next can be pressed.
        /// </summary>
        public void CheckSelectAllState()
        {
            int selected = FileMenuList.Count(p => p.IsSelected);
            // Example: with 5 categories, 0 ticked gives false, 2 give null and 5 give true; an
            // empty list gives false.
            IsSelectAll = selected == 0 ? false : selected == FileMenuList.Count ? (bool?)true : null;
            // A target phone is always needed; a source device is needed for every source except
            // iTunes and iTunes backup.
            bool hasDevices = SelectedAndroidDevice != null
                && (SourceType == ToAndroidSourceType.iTunes || SourceType == ToAndroidSourceType.iTunesBackup || SelectedSourceDevice != null);
            if (IsBackupListView)
            {
                // On the backup list, Next needs a ticked backup in the list of the matching
                // source; a missing list view model yields null, which == true turns into false.
                NextBtnIsEnabled = hasDevices && (SourceType == ToAndroidSourceType.iTunesBackup
                    ? itunesBackupVM?.BackupCollection.Any(p => p.IsSelected) : icloudDetailVM?.BackupCollection.Any(p => p.IsSelected)) == true;
            }
            else
            {
                // iTunes may go on with no categories ticked.
                NextBtnIsEnabled = hasDevices && (selected > 0 || SourceType == ToAndroidSourceType.iTunes);
            }
        }

        public void SetCurrentStep(int step)
        {
            CurrentStep = step;
        }

        /// <summary>
        /// A source device or account was clicked in the popup. For "add account" the iCloud sign-in
        /// opens; the name of the account signed in is returned ("" when none).
        /// </summary>
        public string OnClickTabCommandMethod(DeviceDataViewModel device)
        {
            if (device.MenuTypeEnum == MenuTabEnum.AddAccount)
            {
                // The sign-in window gets 0 for an iCloud source and 1 for any other source.
                var window = new View.WindowView.iCloudWindow.iCloudLoginWindow(SourceType == ToAndroidSourceType.iCloud ? 0 : 1);
                var loginVM = new WindowViewModel.iCloudWindow.iCloudLoginWindowViewModel();
                loginVM.SourceType = SourceType;
                window.DataContext = loginVM;
                ToolsHelperView.OpenTipsWindow(window);
                // A cancelled or failed sign-in leaves the selection unchanged and returns "".
                if (!loginVM.isLoginSuccess)
                {
                    return "";
                }
                device = loginVM.icloudAccount;
                IOSDeviceCollection.Add(device);
            }
            foreach (DeviceDataViewModel item in IOSDeviceCollection)
            {
                // Only the chosen entry stays highlighted.
                item.IsSelected = item == device;
            }
            SelectedSourceDevice = device;
            // The old source's categories are cleared before those of the new source load, or
            // before a backup source moves to its backup list.
            FileMenuList.Clear();
            if (IsBackupSource)
            {
                ShowBackupList();
            }
            else
            {
                LoadMenuItems();
            }
            return device.DeviceName;
        }

        /// <summary>
        /// A device was picked in the popup: a target phone when the popup lists the Android
        /// phones (isAndroidListSource), else a source.
        /// </summary>
        public void SelectDevice(DeviceDataViewModel device)
        {
            if (isAndroidListSource)
            {
                OnMenuTabSelectionDeviceChangedEvent(device);
            }
            else
            {
                OnClickTabCommandMethod(device);
            }
        }

        /// <summary>
        /// The target Android phone was changed in the popup.
        /// </summary>
        public void OnMenuTabSelectionDeviceChangedEvent(DeviceDataViewModel device)
        {
            foreach (DeviceDataViewModel item in AndroidDeviceCollection)
            {
                item.IsSelected = item == device;
            }
            SelectedAndroidDevice = device;
            // On an iCloud backup list a new target clears the connection title.
            if (SourceType == ToAndroidSourceType.iCloudBackup && IsBackupListView)
            {
                BackupListConnectTitle = "";
            }
        }

        /// <summary>
        /// Forgets a signed-in iCloud account; false when it was the last one.
        /// </summary>
        public bool RemoveiCloudAccount(DeviceDataViewModel account)
        {
            // The account is dropped from the cache as well as from the list, so LoadDevices won't
            // add it again.
            ProgramCaches.getInstence().RemoveiCloudAccount(account.DeviceName);
            IOSDeviceCollection.Remove(account);
            if (SelectedSourceDevice == account)
            {
                // The next remaining account becomes the source, or null; its categories must be
                // loaded again.
                SelectedSourceDevice = IOSDeviceCollection.FirstOrDefault();
                FileMenuList.Clear();
            }
            return IOSDeviceCollection.Count > 0;
        }

        /// <summary>
        /// An iCloud source needs a signed-in account; the sign-in list opens when none is chosen.
        /// </summary>
        public bool SelectiCloudID()
        {
            // Refreshing first lets a sign-in made elsewhere count.
            LoadDevices();
            if (SelectedSourceDevice != null && ProgramCaches.getInstence().CheckiCloudLogined(SelectedSourceDevice.DeviceName))
            {
                return true;
            }
            // A placeholder AddAccount entry opens the sign-in; true only when an account actually
            // signed in.
            return !string.IsNullOrEmpty(OnClickTabCommandMethod(new DeviceDataViewModel { MenuTypeEnum = MenuTabEnum.AddAccount }));
        }

        #region Backup list

        private void ShowBackupList()
        {
            UserControl listControl;
            if (SourceType == ToAndroidSourceType.iTunesBackup)
            {
                // The iTunes list view model is created once, but its backup list is rebuilt every
                // time it is shown.
                if (itunesBackupVM == null)
                {
                    itunesBackupVM = new iTunesBackupViewModel(this);
                }
                itunesBackupVM.InitBackupList();
                listControl = new BackupListUC(true) { DataContext = itunesBackupVM };
            }
            else
            {
                icloudDetailVM = CurrentCloudVM();
                // Without a cached iCloud view model for the account, the step and the view stay
                // as they were.
                if (icloudDetailVM == null)
                {
                    return;
                }
                icloudDetailVM.toAndroidDetailView = this;
                icloudDetailVM.RefreshBackupList();
                listControl = new BackupListUC(false) { DataContext = icloudDetailVM };
            }
            // Step 2 is set here, which is also how Back from step 3 ends up on the list.
            SetCurrentStep(2);
            IsBackupListView = true;
            toAndroidDetailControl?.AnimationBackupListControl(true, (BackupListUC)listControl);
            // Next now depends on a ticked backup instead of ticked categories.
            CheckSelectAllState();
        }

        private BackupDataModel SelectedBackup()
        {
            if (SourceType == ToAndroidSourceType.iTunesBackup)
            {
                return itunesBackupVM?.GetSelectiTunesBackup();
            }
            return icloudDetailVM?.GetSelectiCloudBackup();
        }

        #endregion

        #region Steps

        /// <summary>
        /// Next: a backup is analysed for its categories; with the categories picked the transfer starts.
        /// </summary>
        public void OnNextStepCommand()
        {
            // On the backup list, Next analyses the selected backup instead of transferring.
            if (IsBackupSource && IsBackupListView)
            {
                analysedBackup = SelectedBackup();
                if (analysedBackup == null)
                {
                    return;
                }
                // Next stays disabled while the analysis runs.
                NextBtnIsEnabled = false;
                // A backup offers only contacts, messages, calendar, call history and photos,
                // taken from the Android menu items.
                List<MenuItemModel> backupItems = new DeviceMenuManager().CreateAndroidMenuItems()
                    .Where(p => p.ItemCategory == MenuItemCategory.Contacts || p.ItemCategory == MenuItemCategory.Message
                        || p.ItemCategory == MenuItemCategory.Calendar || p.ItemCategory == MenuItemCategory.CallHistory
                        || p.ItemCategory == MenuItemCategory.PhotoLibrary).ToList();
                // The analysis gets this view model and the chosen categories; the backup is kept
                // for StartTransfer.
                analysisVM = new AnalysisBackup(analysedBackup, backupItems, this);
                analysisVM.StartAnalysis();
                return;
            }
            StartTransfer();
        }

        /// <summary>
        /// Back: from the categories of a backup to the backup list, from the list to the devices.
        /// Returns false when this was already the first step (the mover view goes back itself).
        /// </summary>
        public bool OnLastStepCommand(bool isClick)
        {
            // From a backup's categories, the running analysis is stopped and the backup list
            // shown again, which sets step 2.
            if (IsBackupSource && CurrentStep == 3)
            {
                analysisVM?.StopAnalysisItem();
                ShowBackupList();
                return true;
            }
            if (IsBackupSource && CurrentStep == 2)
            {
                // From the backup list back to the device choice on step 1.
                SetCurrentStep(1);
                IsBackupListView = false;
                toAndroidDetailControl?.AnimationBackupListControl(false, null);
                return true;
            }
            return false;
        }

        private void StartTransfer()
        {
            ARDeviceInfo target = SelectedAndroidDevice?._arDevice;
            List<MenuItemModel> items = FileMenuList.Where(p => p.IsSelected).ToList();
            // Every source needs a target phone, and all but iTunes need at least one ticked
            // category; otherwise a warning box is shown and nothing starts.
            if (target == null || (items.Count == 0 && SourceType != ToAndroidSourceType.iTunes))
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("iCloudBackup_View_Selected_Tips"), ButtonType.Ok, false, "", ImageType.Alert);
                return;
            }
            LogMessager.WriteInfo(string.Format("Android Mover: {0} to {1}, {2} categories.", SourceType, target.SerialNumber, items.Count));
            ViewModelBase transferVM = null;
            switch (SourceType)
            {
                case ToAndroidSourceType.IOS:
                    // Requires a selected source, which CheckSelectAllState demands before it
                    // enables Next for this source.
                    IPod pod = SelectedSourceDevice._ipod;
                    DetailControlViewModel iosVM = ProgramCaches.getInstence().MainWindowVM?.GetDeviceDetailManageViewModel(pod);
                    // Each category maps to the source's detail view model for it; categories
                    // without one are dropped by ToDictionary.
                    IOSToAndroidTransferViewModel iosToAndroid = new IOSToAndroidTransferViewModel(pod, target, ToDictionary(items, p => iosVM?.GetSingleMenuItemDetailVM(p)), true);
                    // Adds the target phone's page for each category to the transfer's
                    // toDeviceInfors, so the copies are written through those pages.
                    LinkTargetPages(iosToAndroid.toDeviceInfors, items, target);
                    // Closing the transfer closes the transfer view in the main window.
                    iosToAndroid.ClosetoDeviceViewEvent += vm => ProgramCaches.getInstence().MainWindowObject?.CloseTransferControlView(false, false);
                    transferVM = iosToAndroid;
                    break;
                case ToAndroidSourceType.Android:
                    ARDetailBaseControlViewModel sourceVM = ProgramCaches.getInstence().MainWindowVM?.GetAndroidDetailManageViewModel(SelectedSourceDevice._arDevice.SerialNumber);
                    AndroidToAndroidDeviceViewModel androidToAndroid = new AndroidToAndroidDeviceViewModel(target, ToDictionary(items, p => sourceVM?.GetSingleMenuItemDetailVM(p)), true);
                    LinkTargetPages(androidToAndroid.toDeviceInfors, items, target);
                    androidToAndroid.ClosetoDeviceViewEvent += vm => ProgramCaches.getInstence().MainWindowObject?.CloseTransferControlView(false, false);
                    transferVM = androidToAndroid;
                    break;
                case ToAndroidSourceType.iCloud:
                    // Uses icloudDetailVM from the last time the iCloud categories were loaded.
                    transferVM = new iCloudToAndroidViewModel(target, ToDictionary(items, p => icloudDetailVM?.GetMenuItemCloudViewModel(p)));
                    break;
                case ToAndroidSourceType.iTunes:
                    // iTunes switches the main window to the iTunes view instead of opening a
                    // transfer.
                    ProgramCaches.getInstence().MainWindowVM?.SwitchContentControlView(ControlViewEnum.iTunesView.ToString());
                    return;
                case ToAndroidSourceType.iTunesBackup:
                case ToAndroidSourceType.iCloudBackup:
                    // Backup sources reuse the backup and analysis that Next set on the backup
                    // list.
                    BackupToAndroidViewModel backupVM = new BackupToAndroidViewModel(SourceType, analysedBackup, target, analysisVM);
                    backupVM.selectMenuItem = items;
                    backupVM.toAndroidDetailVM = this;
                    transferVM = backupVM;
                    break;
            }
            // Every case that gets here opens its transfer view model in a new TransferingControl.
            TransferingControl control = new TransferingControl { DataContext = transferVM };
            ProgramCaches.getInstence().MainWindowObject?.OpenTransferControlView(control, false);
        }

        /// <summary>
        /// Each category is written by the target phone's view model of that category.
        /// </summary>
        private static void LinkTargetPages(Dictionary<MenuItemCategory, InformationCacheModel> infors, List<MenuItemModel> items, ARDeviceInfo target)
        {
            // With no view model or cached page for the target, no category gets a target entry.
            ARDetailBaseControlViewModel targetVM = ProgramCaches.getInstence().MainWindowVM?.GetAndroidDetailManageViewModel(target.SerialNumber);
            CachePageModel pages = targetVM?.FindCachePage(target.SerialNumber);
            foreach (MenuItemModel item in items)
            {
                DetailManagerBase page = pages?.GetPageViewModel(item.ItemCategory.ToString());
                // A category without a target page is skipped, and one already present keeps its
                // entry.
                if (page != null && !infors.ContainsKey(item.ItemCategory))
                {
                    infors.Add(item.ItemCategory, new InformationCacheModel { TargetInformationVM = page });
                }
            }
        }

        /// <summary>
        /// Calls detail once per item. Null results and repeated categories are skipped, so the
        /// first item of each category wins. Example: [Contacts → vm1, Photos → null, Contacts →
        /// vm2] gives {Contacts: vm1}.
        /// </summary>
        private static Dictionary<MenuItemCategory, T> ToDictionary<T>(List<MenuItemModel> items, System.Func<MenuItemModel, T> detail) where T : class
        {
            Dictionary<MenuItemCategory, T> result = new Dictionary<MenuItemCategory, T>();
            foreach (MenuItemModel item in items)
            {
                T vm = detail(item);
                if (vm != null && !result.ContainsKey(item.ItemCategory))
                {
                    result.Add(item.ItemCategory, vm);
                }
            }
            return result;
        }

        #endregion
    }
}
