/*
 * Decides which panel the iOS-to-Android mover shows: a no-connection panel, the mover menu, or a
 * per-source detail or transfer control, exposed through CurrControl. The constructor shows the
 * no-connection panel and then subscribes to the RadioNotification singleton's connecting, connect
 * and disconnect events. On each connect or disconnect, the handlers recount devices from the main
 * window view model's collections and update the ARFirstConnect, ARSecondConnect and IosConnect
 * visibility flags. SetAndroidMoverView builds or reuses one ToAndroidDetailControl per
 * AndroidMoverType in controlCache, with iCloud and iCloud backup sharing a single detail view
 * model. RemoveCacheControl evicts entries so that the next visit rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.WindowViewModel;
using AndroidTransfer.View.ViewControl;
using System.Windows.Threading;
using SyncLibrary;
using SyncLibrary.CPod;

using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.View.ViewControl.AndroidMover;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;

namespace AndroidTransfer.ViewModel.AndroidViewModel
{
    /// <summary>
    /// 功能:IOS数据转安卓viewmodel
    /// </summary>
    public class IOSMoveToAndroidViewModel : ViewModelBase
    {
        /// <summary>
        /// 记录无设备连接界面实例
        /// </summary>
        NoConnectControl noConnectView;
        /// <summary>
        /// Host view whose animations and close panel these methods drive. BackToHome and
        /// SetAndroidMoverView use it without a null check, so it must be set before they run; the
        /// other calls use ?. and just skip the animation while it is null.
        /// </summary>
        public IOSMoveToAndroidControl MoveToiOSView = null;

        /// <summary>
        /// Created lazily in CreateNoConnectView. When MoveToiOSVM already holds an
        /// AM_noConnectView, that instance is reused, so both view models show the same
        /// no-connection panel.
        /// </summary>
        private AndroidNoConnectControl androidDisConnectView;
        /// <summary>
        /// Built on first use in InitTransferProgress. Cleared on any disconnect that leaves
        /// CIPodManager with no iPod, so the next transfer starts with a fresh control and view
        /// model.
        /// </summary>
        private ToAndroidDetailControl toandroidControl;
        public ToAndroidDetailViewModel toandroidVM;
        #region fields
        /// <summary>
        /// All three flags stay Collapsed until a connect or disconnect event recounts devices.
        /// </summary>
        private Visibility _arFirstConnect = Visibility.Collapsed;
        private Visibility _arSecondConnect = Visibility.Collapsed;
        private Visibility _iosConnect = Visibility.Collapsed;
        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public IOSMoveToAndroidViewModel()
        {
            // Runs before the event subscriptions, so the first CurrControl is the no-connection
            // panel, provided an Application exists.
            CreateNoConnectView();

            RadioNotification radio = RadioNotification.getInstence();
            radio.ConnectingIOSDeviceEvent += RadioNotification_ConnectingDeviceEvent;
            radio.DisconnectAllDeviceEvent += RadioNotification_DisconnectAllDeviceEvent;
            radio.ConnectAllDeviceEvent += RadioNotification_ConnectAllDeviceEvent;

        }

        #region
        /// <summary>
        /// Visible when at least one Android device is counted; ARSecondConnect becomes Visible
        /// only when two or more are counted.
        /// </summary>
        public Visibility ARFirstConnect
        {
            get
            {
                return _arFirstConnect;
            }

            set
            {
                _arFirstConnect = value;
                OnPropertyChanged("ARFirstConnect");
            }
        }

        public Visibility ARSecondConnect
        {
            get
            {
                return _arSecondConnect;
            }

            set
            {
                _arSecondConnect = value;
                OnPropertyChanged("ARSecondConnect");
            }
        }
        public Visibility IosConnect
        {
            get
            {
                return _iosConnect;
            }

            set
            {
                _iosConnect = value;
                OnPropertyChanged("IosConnect");
            }
        }
        #endregion

        /// <summary>
        /// 用于缓存每种移动模式对应的控件
        /// <see cref="AndroidMoverType"/>用于索引不同的移动方式如(iCloud)
        /// <see cref="ToAndroidSourceType"/>用于索引对应的控件
        /// </summary>
        Dictionary<AndroidMoverType, ToAndroidDetailControl> controlCache = new Dictionary<AndroidMoverType, ToAndroidDetailControl>();

        /// <summary>
        /// Overwritten only in the uncached iCloud branch of SetAndroidMoverView, where it is
        /// handed to the login window's view model.
        /// </summary>
        ToAndroidSourceType sourceType = ToAndroidSourceType.Android;

        /// <summary>
        /// 界面显示的界面（如果无definecontrol绑定这个属性）
        /// </summary>
        UserControl _currControl;
        /// <summary>
        /// The content the view displays. Every navigation method works by assigning this property,
        /// and the setter raises the change notification.
        /// </summary>
        public UserControl CurrControl
        {
            get { return _currControl; }
            set
            {
                _currControl = value;
                OnPropertyChanged("CurrControl");
            }
        }

        #region Command
        private ICommand installiTunesCommand;
        /// <summary>
        /// 安装itunes
        /// </summary>
        public ICommand InstalliTunesCommand
        {
            get
            {
                return new RelayCommand(p => { this.OnInstalliTunesCommand(); });
            }
            set
            {
                this.installiTunesCommand = value;
                OnPropertyChanged("CurrControl");
            }
        }

        /// <summary>
        /// 连接中的界面
        /// </summary>
        private AndroidMoverView androidMoverControl = null;
        #endregion

        /// <summary>
        /// Returns to the mover menu and hides the close panel. androidMoverControl is created only
        /// when the Android device count reaches exactly one, so until then this sets CurrControl
        /// to null.
        /// </summary>
        public void BackToHome()
        {
            MoveToiOSView?.AnimationConnectedPanel();
            this.CurrControl = this.androidMoverControl as AndroidMoverView;
            MoveToiOSView.P_Close.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// 打开itunes官网页面
        /// </summary>
        private void OnInstalliTunesCommand()
        {
            ToolsHelperView.OpenWebPage("https://www.apple.com/itunes/download/");
        }

        /// <summary>
        /// 设置‘未连接’界面
        /// </summary>
        void CreateNoConnectView()
        {
            // Without an Application there is no dispatcher to marshal to, so the panel stays as
            // it is.
            if (Application.Current == null) return;
            // Invoke runs the body synchronously on the UI thread, whichever thread raised the
            // event that led here.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var vm = ProgramCaches.getInstence();
                if (vm.MainWindowVM != null)
                {
                    // The main window's top border is removed while the no-connection panel is
                    // shown.
                    vm.MainWindowVM.TopBorderThickness = new System.Windows.Thickness(0);
                }
                if (androidDisConnectView == null)
                {
                    if (vm.MoveToiOSVM != null && vm.MoveToiOSVM.AM_noConnectView != null)
                        androidDisConnectView = vm.MoveToiOSVM.AM_noConnectView;
                    else
                        androidDisConnectView = new AndroidNoConnectControl(true);
                }

                MoveToiOSView?.AnimationConnectedPanel();
                this.CurrControl = androidDisConnectView;
            });
        }

        /// <summary>
        /// 进入到 进度条显示界面（转移界面）
        /// </summary>
        public void InitTransferProgress()
        {
            // Switches only while CIPodManager lists at least one iPod; otherwise the current
            // panel stays.
            if (ISSwitchTransferIOSToAndroidUI())
            {
                if (Application.Current == null) return;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (toandroidVM == null)
                    {
                        toandroidVM = new ToAndroidDetailViewModel();
                    }

                    if (toandroidControl == null)
                    {
                        toandroidControl = new ToAndroidDetailControl();
                    }

                    // DataContext is reassigned on every call, so a view model recreated after a
                    // disconnect gets bound to an existing control.
                    toandroidControl.DataContext = toandroidVM;

                    MoveToiOSView?.AnimationConnectedPanel();
                    this.CurrControl = toandroidControl;
                });
            }
        }

        /// <summary>
        /// True when the iPod list is non-null and has one or more entries; a null or empty list
        /// gives false.
        /// </summary>
        private bool ISSwitchTransferIOSToAndroidUI()
        {
            List<IPod> iPod_list = CIPodManager.getInstence().GetAllCIPod();
            if (iPod_list != null && iPod_list.Count() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 设备断开事件方法
        /// </summary>
        /// <param name="disConnectedType">断开设备类型</param>
        /// <param name="seriaNumber">断开设备的唯一标识</param>
        void RadioNotification_DisconnectAllDeviceEvent(MenuTabEnum disConnectedType, string seriaNumber)
        {
            // When no iPod remains, the transfer control and its view model are dropped, and
            // InitTransferProgress rebuilds them.
            if (!ISSwitchTransferIOSToAndroidUI())
            {
                toandroidVM = null;
                toandroidControl = null;
            }

            if (disConnectedType == MenuTabEnum.AndroidDevice)
            {
                // Stays false if the main view model, its tab view model or its collection is
                // missing, and in that case the no-connection panel is shown.
                bool isFindCount = false;
                HomeMainViewModel homeMain = ProgramCaches.getInstence().MainWindowVM;
                if (homeMain != null && homeMain.MenuTabControlVM != null && homeMain.MenuTabControlVM.DeviceCollection != null)
                {
                    //檢查是否AndroidDevice連接數為零，顯示NoConnectView畫面
                    var result = homeMain.MenuTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice);
                    // Example: with two Android devices listed and one unplugged, count is 1.
                    // ARFirstConnect stays Visible, ARSecondConnect becomes Collapsed, and the
                    // panel is left unchanged.
                    int count = result.Count();
                    isFindCount = count > 0 ? true : false;
                    ARFirstConnect = count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    ARSecondConnect = count > 1 ? Visibility.Visible : Visibility.Collapsed;
                }
                if (!isFindCount)
                    CreateNoConnectView();
            }
            else if (disConnectedType == MenuTabEnum.IOSDevice)
            {
                // An iOS disconnect only updates IosConnect; CurrControl is not changed.
                HomeMainViewModel homeIOSMain = ProgramCaches.getInstence().MainWindowVM;
                if (homeIOSMain != null && homeIOSMain.MenuIOSTabControlVM != null && homeIOSMain.MenuIOSTabControlVM.DeviceCollection != null)
                {
                    //檢查IOSDevice連接數
                    var result = homeIOSMain.MenuIOSTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.IOSDevice);
                    int count = result.Count();
                    IosConnect = count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private void RadioNotification_ConnectingDeviceEvent()
        {
            // Reacts only while the current control is a NoConnectControl; otherwise the
            // connecting event is ignored.
            if (this.CurrControl is NoConnectControl)
            {
                (this.CurrControl as NoConnectControl).ConnetingSwitchImage();
            }
        }
        /// <summary>
        /// 连接设备方法
        /// </summary>
        /// <param name="connectedType">连接设备类型</param>
        /// <param name="seriaNumber">连接设备的唯一标识</param>
        void RadioNotification_ConnectAllDeviceEvent(MenuTabEnum connectedType, string seriaNumber)
        {
            if (connectedType == MenuTabEnum.AndroidDevice)
            {
                HomeMainViewModel homeMain = ProgramCaches.getInstence().MainWindowVM;
                if (homeMain != null && homeMain.MenuTabControlVM != null && homeMain.MenuTabControlVM != null)
                {
                    var result = homeMain.MenuTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice);
                    int count = result.Count();

                    // The menu is shown only when the Android count is exactly 1, meaning the
                    // first device. A second device (count 2) updates ARSecondConnect but leaves
                    // the current panel in place.
                    if (count == 1)
                    {
                        if (androidMoverControl == null)
                        {
                            androidMoverControl = new AndroidMoverView();
                            // The menu binds to this view model, so its commands and visibility
                            // flags resolve here.
                            androidMoverControl.DataContext = this;
                        }
                        MoveToiOSView?.AnimationConnectedPanel();
                        this.CurrControl = this.androidMoverControl as AndroidMoverView;
                    }

                    ARFirstConnect = count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    ARSecondConnect = count > 1 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            else if (connectedType == MenuTabEnum.IOSDevice)
            {
                HomeMainViewModel homeMain = ProgramCaches.getInstence().MainWindowVM;
                if (homeMain != null && homeMain.MenuIOSTabControlVM != null && homeMain.MenuIOSTabControlVM.DeviceCollection != null)
                {
                    var result = homeMain.MenuIOSTabControlVM.DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.IOSDevice);
                    int count = result.Count();

                    // An iOS connect only updates IosConnect and does not change the panel.
                    IosConnect = count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 設定移轉來源為Itunes時的畫面
        /// </summary>
        public void SetAndroidMoverView(AndroidMoverType androidMoverType, bool isICloudBackup = false)
        {
            // Only the two iTunes types set a title key here. Other types pass an empty key, and
            // the iCloud branches set their own title further down.
            string topTitleStr = "";

            switch (androidMoverType)
            {
                case AndroidMoverType.FromiTunes:
                    topTitleStr = "AM_Connect_iTunesToAndroid_1";
                    break;
                case AndroidMoverType.FromiTunesBackup:
                    topTitleStr = "AM_Connect_iTunesBackupToAndroid_1";
                    break;
                default:
                    break;
            }

            ProgramCaches.getInstence().MainWindowVM?.SetTopTitle(topTitleStr);
            // The close panel becomes visible before any early return below, so it stays shown
            // even if the user cancels account selection.
            MoveToiOSView.P_Close.Visibility = System.Windows.Visibility.Visible;

            //是否已经添加过缓存控件
            if (controlCache.ContainsKey(androidMoverType))
            {
                //获取控件
                var control = controlCache[androidMoverType];

                //从控件获取viewmodel
                var detailVM = control.DataContext as ToAndroidDetailViewModel;

                //特殊处理icloud的移动，需要选取并沙盒化一份iCloud帐户信息
                if (androidMoverType == AndroidMoverType.Fromicloud)
                {
                    // For a cached iCloud control, the account selection runs again on every
                    // visit. A false result stops here, before the panel switch.
                    if (!detailVM.SelectiCloudID())
                    {
                        return;
                    }

                    ProgramCaches.getInstence().MainWindowVM?.SetTopTitle("AM_Connect_iCloudToAndroid_1");
                    detailVM.SourceType = ToAndroidSourceType.iCloud;
                }
                else if (androidMoverType == AndroidMoverType.FromiCloudBackup)
                {
                    if (!detailVM.SelectiCloudID())
                    {
                        return;
                    }

                    ProgramCaches.getInstence().MainWindowVM?.SetTopTitle("AM_Connect_iCloudBackupToAndroid_1");
                    detailVM.SourceType = ToAndroidSourceType.iCloudBackup;

                    // A cached iCloud backup view model is moved to step 2 and its select-all
                    // state is rechecked. While it shows the backup list with no Android device
                    // chosen, the title is set to the no-device text.
                    detailVM.SetCurrentStep(2);
                    detailVM.CheckSelectAllState();
                    if (detailVM.IsBackupListView && detailVM.SelectedAndroidDevice == null)
                    {
                        detailVM.BackupListConnectTitle = LanguageResManager.GetResourceValue("AndroidMover_SelectiCloudBackupTitle_nodevice");
                    }
                }

                //切换到提取数据界面
                MoveToiOSView.AnimationChooseMenuItemPanel(true, control);
            }
            else //没有缓存控件，那么创建新的控件，并且绑定相关的viewmodel，并缓存。
            {
                // A new control is created even when the iCloud view model is taken from the other
                // iCloud entry, so each mover type keeps its own control.
                ToAndroidDetailControl detailControl = null; ;
                ToAndroidDetailViewModel detailVM = null;
                detailControl = new ToAndroidDetailControl();

                switch (androidMoverType)
                {
                    case AndroidMoverType.Fromicloud:
                    case AndroidMoverType.FromiCloudBackup:
                        ToAndroidDetailControl hasDetailControl = null;
                        bool isInitLoginWindow = false;

                        // iCloud and iCloud backup share one detail view model, looked up under
                        // Fromicloud first and then under FromiCloudBackup. Example: after iCloud
                        // was opened, choosing iCloud backup builds a new control around the same
                        // view model, which is then switched to iCloudBackup below.
                        if (controlCache.ContainsKey(AndroidMoverType.Fromicloud))
                            hasDetailControl = controlCache[AndroidMoverType.Fromicloud];
                        if (hasDetailControl == null)
                        {
                            if (controlCache.ContainsKey(AndroidMoverType.FromiCloudBackup))
                                hasDetailControl = controlCache[AndroidMoverType.FromiCloudBackup];
                        }
                        if (hasDetailControl != null)
                        {
                            detailVM = hasDetailControl.DataContext as ToAndroidDetailViewModel;
                        }
                        else
                        {
                            if (androidMoverType == AndroidMoverType.Fromicloud)
                            {
                                sourceType = ToAndroidSourceType.iCloud;
                            }
                            else
                            {
                                sourceType = ToAndroidSourceType.iCloudBackup;
                            }

                            // If ProgramCaches already holds an iCloud detail view model, its
                            // account name is reused. Otherwise the login window opens, and its
                            // result is read right after OpenTipsWindow returns.
                            var IcloudDetailVM = ProgramCaches.getInstence().GetiCloudDetailViewModel("");
                            if (IcloudDetailVM == null)
                            {
                                // The window receives 0 for Fromicloud and 1 for FromiCloudBackup.
                                View.WindowView.iCloudWindow.iCloudLoginWindow window = new View.WindowView.iCloudWindow.iCloudLoginWindow(androidMoverType == AndroidMoverType.Fromicloud ? 0 : 1);
                                WindowViewModel.iCloudWindow.iCloudLoginWindowViewModel icloudVM = new WindowViewModel.iCloudWindow.iCloudLoginWindowViewModel();
                                icloudVM.SourceType = this.sourceType;
                                window.DataContext = icloudVM;
                                ToolsHelperView.OpenTipsWindow(window);
                                // A failed or cancelled login returns before anything is created
                                // or cached.
                                if (!icloudVM.isLoginSuccess)
                                {
                                    return;
                                }
                                // Marks that the login just chose an account, so the
                                // SelectiCloudID prompt below is skipped.
                                isInitLoginWindow = true;
                                // Both new iCloud view models start with the iCloud source type;
                                // the backup case overwrites it below.
                                detailVM = new ToAndroidDetailViewModel(ToAndroidSourceType.iCloud, icloudVM.icloudAccount);
                            }
                            else
                            {
                                detailVM = new ToAndroidDetailViewModel(ToAndroidSourceType.iCloud, IcloudDetailVM.GetCloudName());
                            }
                        }



                        // A reused view model or a cached account still has to pass
                        // SelectiCloudID; returning here leaves nothing cached.
                        if (isInitLoginWindow == false && detailVM.SelectiCloudID() == false)
                        {
                            return;
                        }

                        if (androidMoverType == AndroidMoverType.FromiCloudBackup)
                        {
                            detailVM.SourceType = ToAndroidSourceType.iCloudBackup;
                            ProgramCaches.getInstence().MainWindowVM?.SetTopTitle("AM_Connect_iCloudBackupToAndroid_1");

                            // Unlike the cached path, a freshly entered backup view always starts
                            // with the no-device title.
                            detailVM.BackupListConnectTitle = LanguageResManager.GetResourceValue("AndroidMover_SelectiCloudBackupTitle_nodevice");
                        }
                        else
                        {
                            detailVM.SourceType = ToAndroidSourceType.iCloud;
                            ProgramCaches.getInstence().MainWindowVM?.SetTopTitle("AM_Connect_iCloudToAndroid_1");
                        }

                        break;
                    case AndroidMoverType.FromiOS:
                        detailVM = new ToAndroidDetailViewModel();
                        break;
                    case AndroidMoverType.FromiTunes:
                        // If iTunes is not installed, the download page is opened and the method
                        // returns without creating or caching a control.
                        if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsInstallITunes)
                        {
                            OnInstalliTunesCommand();
                            return;
                        }
                        // The null is cast to DeviceDataViewModel to pick that constructor
                        // overload.
                        detailVM = new ToAndroidDetailViewModel(ToAndroidSourceType.iTunes, (DeviceDataViewModel)null);
                        break;
                    case AndroidMoverType.FromiTunesBackup:
                        detailVM = new ToAndroidDetailViewModel(ToAndroidSourceType.iTunesBackup, (DeviceDataViewModel)null);
                        break;
                    case AndroidMoverType.FromAndroid:
                        detailVM = new ToAndroidDetailViewModel(ToAndroidSourceType.Android, (DeviceDataViewModel)null);
                        break;
                    default:
                        break;
                }
                detailControl.DataContext = detailVM;

                // Guarded because Dictionary.Add throws on a key that is already present.
                if (!controlCache.ContainsKey(androidMoverType))
                {
                    controlCache.Add(androidMoverType, detailControl);
                }

                // The same panel-switch animation as the cached path, now with the new control.
                MoveToiOSView.AnimationChooseMenuItemPanel(true, detailControl);
            }
        }

        /// <summary>
        /// 移除缓存的界面。某些功能每次进入都需要重新加载数据。则点击返回时，需要移除该控件，下次进入再加载。
        /// </summary>
        /// <param name="moverType"></param>
        public void RemoveCacheControl(AndroidMoverType moverType)
        {
            // Both iCloud keys are removed together because they share one view model. Example:
            // leaving iCloud backup also drops the iCloud entry, so either type logs in or selects
            // an account again on its next visit.
            if (AndroidMoverType.Fromicloud == moverType || AndroidMoverType.FromiCloudBackup == moverType)
            {
                if (controlCache.ContainsKey(AndroidMoverType.Fromicloud))
                {
                    controlCache.Remove(AndroidMoverType.Fromicloud);
                }
                if (controlCache.ContainsKey(AndroidMoverType.FromiCloudBackup))
                {
                    controlCache.Remove(AndroidMoverType.FromiCloudBackup);
                }
            }
            else
            {
                // Other types evict only their own entry; a key that is not cached is ignored.
                if (controlCache.ContainsKey(moverType))
                {
                    controlCache.Remove(moverType);
                }
            }
        }



    }
}
