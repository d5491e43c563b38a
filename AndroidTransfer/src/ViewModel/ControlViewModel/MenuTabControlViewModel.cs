/*
 * Keeps the ordered list of menu-bar tabs that the main window binds to: iOS devices, Android
 * devices, iCloud accounts and a Wi-Fi connect entry. It also keeps the main window view model's
 * device-selector state in step with that list. The add methods run on the WPF dispatcher under a
 * shared lock and insert each entry at an index counted from the iOS and Android tabs already
 * present, so iOS tabs come first, then Android, then iCloud, with the Wi-Fi entry appended behind
 * them. Entries added through the add methods get relay commands wired back to this class's click,
 * close, detail, restart and shutdown handlers. Selection is tracked both by each entry's
 * SelectDevice flag and by CurrSerialNumber, which the click and set-selected paths compare
 * against before switching views. Lookup helpers search the list for the selected or a named
 * device of a given menu type.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.ViewControl.AndroidControl;
using AndroidTransfer.View.ViewControl.AndroidMover;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.ViewModel.AndroidViewModel;
using AndroidTransfer.ViewModel.WindowViewModel;
using CommonModelLibrary.Model;
using SyncLibrary;
using IPhoneConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolsHelper.GoogleTracing;
namespace AndroidTransfer.ViewModel.ControlViewModel
{
    /// <summary>
    /// View model behind the menu tab strip; all tab ordering, selection flags and selector
    /// visibility handled in this file go through DeviceCollection.
    /// </summary>
    public class MenuTabControlViewModel: ViewModelBase
    {
        #region --绑定属性和事件--

        /// <summary>
        /// Starts non-null, but the public setter accepts any value, so AddDeviceToMenuContent and
        /// AddRestoreDevice recreate it when they find it null.
        /// </summary>
        ObservableCollection<DeviceDataViewModel> _deviceCollection = new ObservableCollection<DeviceDataViewModel>();

        /// <summary>
        /// Replacing the whole collection raises a DeviceCollection change so bindings attach to
        /// the new instance; in-place Insert, Add, Remove and Clear rely on ObservableCollection's
        /// own collection-changed notifications instead.
        /// </summary>
        public ObservableCollection<DeviceDataViewModel> DeviceCollection
        {
            get { return _deviceCollection; }
            set 
            {
                _deviceCollection = value;
                OnPropertyChanged("DeviceCollection");
            }
        }

        /// <summary>
        /// Serializes the read-count-insert sequences of the add methods so index calculations are
        /// not taken from a list another add is changing. Monitor locks are re-entrant for the same
        /// thread, which lets AddDeviceToMenuContent call AddWIFIConnectToMenuOperate while still
        /// holding it.
        /// </summary>
        object addDeviceObject = new object();

        /// <summary>
        /// Raised only through OnSelectionDeviceChangedEvent; no method in this class calls that,
        /// so subscribers are notified only when outside code does.
        /// </summary>
        public event SelectionDeviceChangedHander SelectionDeviceChangedEvent;
        
        /// <summary>
        /// Identity of the tab the user is currently on, or empty for none. Depending on which
        /// method set it last it can be an iOS serial, an Android serial or an iCloud identity.
        /// OnClickTabCommandMethod and SetCurrentSelectedDevice compare against it to skip
        /// redundant switches.
        /// </summary>
        public string CurrSerialNumber = "";

        /// <summary>
        /// 是否Anyrec ios
        /// </summary>
        public bool isiOSVM;

        /// <summary>
        /// The flag is stored in isiOSVM; RemoveDeviceDataViewModel skips recomputing the main
        /// window's selector state when it is true.
        /// </summary>
        public MenuTabControlViewModel(bool isiOS = false)
        {
            isiOSVM = isiOS;
        }

        /// <summary>
        /// 安卓在上层菜单栏增加设备
        /// </summary>
        /// <param name="deviceDataVM"></param>
        public void AddDeviceToMenuContent(DeviceDataViewModel deviceDataVM,bool isDetail = false)
        {
            // Without a running WPF application there is no dispatcher to marshal onto, so the add
            // is silently dropped.
            if (System.Windows.Application.Current == null)
                return;
            // Invoke blocks the caller until the UI thread has applied the change, so a caller on
            // a background thread sees the updated collection when the call returns.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(
            () =>
            {
                if(DeviceCollection == null)
                    DeviceCollection = new ObservableCollection<DeviceDataViewModel>();
                // ProgramCaches.getInstence supplies the shared main window view model whose
                // current view and selector properties are read and written below.
                ProgramCaches programCaches = ProgramCaches.getInstence();
                HomeMainViewModel mainVM = programCaches.MainWindowVM;
                lock (addDeviceObject)
                {
                    // The snapshot is taken before insertion, so the counts below exclude the new
                    // entry. The duplicate check on DeviceIdentity guards only the command wiring;
                    // the positioning and insertion that follow run on every call.
                    var devicetemp = DeviceCollection.ToList();
                    if (devicetemp.Find(d => d.DeviceIdentity == deviceDataVM.DeviceIdentity) == null)
                    {
                        // Each lambda captures deviceDataVM itself, so the command always acts on
                        // this entry whatever parameter the view passes.
                        deviceDataVM.ClickTabCommand = new RelayCommand((param) => this.OnClickTabCommandMethod(deviceDataVM));
                        deviceDataVM.CloseTabCommand = new RelayCommand((param) => this.OnExitTabCommandMethod(deviceDataVM));
                        deviceDataVM.DetailTabCommand = new RelayCommand((param) => this.OnDetailTabCommandMethod(deviceDataVM));
                        // Restart and shutdown commands are created only for entries that report
                        // themselves as iOS devices; Android entries get click, close and detail
                        // commands only.
                        if (deviceDataVM.isCheckDeviceiOS())
                        {
                            deviceDataVM.RestartDeviceCommand = new RelayCommand((param) => this.OnClickRestartCommandMethod(deviceDataVM));
                            deviceDataVM.ShutdownDeviceCommand = new RelayCommand((param) => this.OnClickShutdownCommandMethod(deviceDataVM));
                        }
                    }
                    // These counts mark the end of the iOS block and of the Android block.
                    // Example: with 2 iOS tabs and 1 Android tab, a new iOS tab goes to index 2
                    // and a new Android tab to index 3.
                    int iOSCount = devicetemp.FindAll(d => d.MenuTypeEnum == MenuTabEnum.IOSDevice).Count();
                    int androidCount = devicetemp.FindAll(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice).Count();
                    if (deviceDataVM.MenuTypeEnum == MenuTabEnum.IOSDevice)
                    {
                        // The first iOS tab goes to the top, is marked selected and shows the
                        // group header label; later iOS tabs are inserted at the end of the iOS
                        // block without a header. CurrSerialNumber moves to the new device only if
                        // the main window is already on the device view.
                        if(iOSCount == 0)
                        {
                            if(mainVM.CurrViewEnum == ControlViewEnum.DeviceView)
                                CurrSerialNumber = deviceDataVM.DeviceIdentity;
                            deviceDataVM.SelectDevice = true;
                            deviceDataVM.DeviceTypeVisual = System.Windows.Visibility.Visible;
                            deviceDataVM.deviceTypeNameKey = "nav_IOSDevcie";
                            deviceDataVM.DeviceTypeName = LanguageResManager.GetResourceValue("nav_IOSDevcie");
                            DeviceCollection.Insert(0, deviceDataVM);
                        }
                        else
                            DeviceCollection.Insert(iOSCount, deviceDataVM);
                        // Border visibility is recalculated only after an iOS insert; the Android
                        // branch does not call it.
                        this.SetBorderVisual();                        
                    }
                    else if (deviceDataVM.MenuTypeEnum == MenuTabEnum.AndroidDevice)
                    {
                        // With no iOS tabs the Android block starts at index 0. Example: 0 iOS and
                        // 2 Android tabs puts the new one at index 2. Only the very first Android
                        // tab, with no iOS tab present, is auto-selected and may become
                        // CurrSerialNumber.
                        if (iOSCount == 0)
                        {
                            if (androidCount == 0)
                            {
                                if(mainVM.CurrViewEnum == ControlViewEnum.AndroidView)
                                    CurrSerialNumber = deviceDataVM.DeviceIdentity;
                                deviceDataVM.SelectDevice = true;
                                deviceDataVM.DeviceTypeVisual = System.Windows.Visibility.Visible;
                                deviceDataVM.deviceTypeNameKey = "nav_AndroidDevcie";
                                deviceDataVM.DeviceTypeName = LanguageResManager.GetResourceValue("nav_AndroidDevcie");
                                DeviceCollection.Insert(0, deviceDataVM);
                            }
                            else
                                DeviceCollection.Insert(androidCount, deviceDataVM);
                        }
                        else
                        {
                            // With iOS tabs present the Android block starts right after them. The
                            // first Android tab here gets the header but is not auto-selected,
                            // since an iOS tab already holds the selection. Example: 2 iOS and 0
                            // Android tabs puts it at index 2.
                            if (androidCount == 0)
                            {
                                deviceDataVM.DeviceTypeVisual = System.Windows.Visibility.Visible;
                                deviceDataVM.deviceTypeNameKey = "nav_AndroidDevcie";
                                deviceDataVM.DeviceTypeName = LanguageResManager.GetResourceValue("nav_AndroidDevcie");
                                DeviceCollection.Insert(iOSCount, deviceDataVM);
                            }
                            else
                                DeviceCollection.Insert(iOSCount + androidCount, deviceDataVM);
                        }
                    }
                    //根据是否有连接设备关联WiFi图标是否显示
                    int showCount = DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.AddWIFiConnect).Count();
                    // The Wi-Fi entry is added only when none exists yet. This check runs for any
                    // menu type passed in, not just iOS or Android.
                    if (showCount == 0)
                        this.AddWIFIConnectToMenuOperate();
                    // The non-short-circuit & evaluates all three operands. The count includes
                    // every tab, the Wi-Fi entry too, so one device plus the Wi-Fi tab already
                    // gives 2 and enables the selector. This branch only turns the selector on and
                    // never turns it off.
                    if (!programCaches.IsTransfering & mainVM.IsPageBtnEnable & DeviceCollection.Count() > 1)
                    {
                        mainVM.SelDeviceEnabled = true;
                        mainVM.NoDeviceCheckBoxArrow = Visibility.Visible;
                        mainVM.MultiDeviceMark = Visibility.Visible; 
                    }
                }
            }));
        }

        /// <summary>
        /// 添加WIFI传输to菜单栏视图
        /// </summary>
        public void AddWIFIConnectToMenuOperate()
        {
            // Same no-application guard as the other add methods.
            if (System.Windows.Application.Current == null)
                return;
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(
            () =>
            {
                // When reached from AddDeviceToMenuContent this already runs on the UI thread, so
                // Invoke executes inline and the same thread re-enters the lock without blocking.
                lock (addDeviceObject)
                {
                    // The pseudo-entry has the fixed identity "WIFIConnect". Its detail, exit and
                    // capacity areas are collapsed so it renders as a plain action tab. Only the
                    // click command is wired, and OnClickTabCommandMethod opens the connection
                    // window for this menu type instead of switching views.
                    DeviceDataViewModel deviceAccountData = new DeviceDataViewModel("AddWifiConnect");
                    deviceAccountData.deviceNameKey = "device_addWIFIConnectAcount";
                    deviceAccountData.DeviceName = LanguageResManager.GetResourceValue("device_addWIFIConnectAcount");
                    deviceAccountData.DeviceIdentity = "WIFIConnect";
                    deviceAccountData.DetailVisibility = System.Windows.Visibility.Collapsed;
                    deviceAccountData.ExitVisibility = System.Windows.Visibility.Collapsed;
                    deviceAccountData.DeviceCapacityVisual = System.Windows.Visibility.Collapsed;
                    deviceAccountData.ClickTabCommand = new RelayCommand((param) => this.OnClickTabCommandMethod(deviceAccountData));
                    // Add appends at the end. Later device inserts use indices counted from the
                    // front, so this entry stays behind the device tabs.
                    DeviceCollection.Add(deviceAccountData);
                }
            }));
        }

        /// <summary>
        /// 详情页切换菜单栏对应视图
        /// </summary>
        /// <param name="deviceDataVM"></param>
        public void AddDetailDeviceToMenuContent(DeviceDataViewModel deviceDataVM)
        {
            // Same no-application guard as the other add methods.
            if (System.Windows.Application.Current == null)
                return;
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(
            () =>
            {
                ProgramCaches programCaches = ProgramCaches.getInstence();
                HomeMainViewModel mainVM = programCaches.MainWindowVM;
                lock (addDeviceObject)
                {
                    // The entry is appended only when its identity is absent. No commands are
                    // attached here, and it is not positioned by menu type like in the other add
                    // methods.
                    var devicetemp = DeviceCollection.ToList();
                    if (devicetemp.Find(d => d.DeviceIdentity == deviceDataVM.DeviceIdentity) == null)
                    {
                        DeviceCollection.Add(deviceDataVM);
                    }
                }
            }));
        }

        /// <summary>
        /// 添加连接的设备视图(用于Restore)
        /// </summary>
        /// <param name="deviceDataVM"></param>
        public void AddRestoreDevice(DeviceDataViewModel deviceDataVM, bool isFirst = false)
        {
            // Same no-application guard as the other add methods.
            if (System.Windows.Application.Current == null)
                return;
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(
            () =>
            {
                // Recreates the collection if the setter was given null, as AddDeviceToMenuContent
                // does.
                if (DeviceCollection == null)
                    DeviceCollection = new ObservableCollection<DeviceDataViewModel>();
                HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
                lock (addDeviceObject)
                {
                    // As in AddDeviceToMenuContent, the duplicate check guards only the command
                    // wiring, not the insertion below.
                    var devicetemp = DeviceCollection.ToList();
                    if (devicetemp.Find(d => d.DeviceIdentity == deviceDataVM.DeviceIdentity) == null)
                    {
                        deviceDataVM.ClickTabCommand = new RelayCommand((param) => this.OnClickTabCommandMethod(deviceDataVM));
                        deviceDataVM.CloseTabCommand = new RelayCommand((param) => this.OnExitTabCommandMethod(deviceDataVM));
                        deviceDataVM.DetailTabCommand = new RelayCommand((param) => this.OnDetailTabCommandMethod(deviceDataVM));
                        if (deviceDataVM.isCheckDeviceiOS())
                        {
                            deviceDataVM.RestartDeviceCommand = new RelayCommand((param) => this.OnClickRestartCommandMethod(deviceDataVM));
                            deviceDataVM.ShutdownDeviceCommand = new RelayCommand((param) => this.OnClickShutdownCommandMethod(deviceDataVM));
                        }
                    }
                    // Only iOS entries are placed here. An entry of any other menu type gets its
                    // commands but is neither inserted nor changed.
                    int iOSCount = devicetemp.FindAll(d => d.MenuTypeEnum == MenuTabEnum.IOSDevice).Count();
                    if (deviceDataVM.MenuTypeEnum == MenuTabEnum.IOSDevice)
                    {
                        // CurrSerialNumber follows the new entry only when the device view is
                        // showing.
                        if (mainVM.CurrViewEnum == ControlViewEnum.DeviceView)
                            CurrSerialNumber = deviceDataVM.DeviceIdentity;

                        // Every iOS entry added this way is marked selected, and other entries'
                        // SelectDevice flags are not cleared. Several iOS tabs can therefore be
                        // flagged at once, and the lookups below return the first one in
                        // collection order.
                        deviceDataVM.SelectDevice = true;
                        // isFirst alone decides top placement and the group header, whatever
                        // iOSCount is, so callers must pass true for only one entry. Example:
                        // iOSCount 2 with isFirst false inserts at index 2.
                        if (isFirst)
                        {
                            deviceDataVM.DeviceTypeVisual = System.Windows.Visibility.Visible;
                            deviceDataVM.deviceTypeNameKey = "nav_IOSDevcie";
                            deviceDataVM.DeviceTypeName = LanguageResManager.GetResourceValue("nav_IOSDevcie");
                            DeviceCollection.Insert(0, deviceDataVM);
                        }
                        else
                            DeviceCollection.Insert(iOSCount, deviceDataVM);
                    }
                }
            }));
        }

        /// <summary>
        /// 设置连接的Android设备是否显示彩色框线(依据多台设备连接显示的顺序)
        /// </summary>
        private void SetBorderVisual()
        {
            // The query is deferred, so each Count() and the foreach below re-evaluate it against
            // the live collection.
            var androidDeviceDatas = DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice);
            if (androidDeviceDatas != null && androidDeviceDatas.Count() > 0)
            {
                // Every Android tab's border is hidden first, so only the one made visible
                // afterwards shows it.
                foreach (var deviceVMItem in androidDeviceDatas)
                    deviceVMItem.DeviceBorderVisual = System.Windows.Visibility.Collapsed;

                int androidCount = androidDeviceDatas.Count();
                for (int i = 0; i < DeviceCollection.Count; i++)
                    DeviceCollection[androidCount - 1].DeviceBorderVisual = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// 总菜单 添加iCloud视图
        /// </summary>
        public void AddiCloudToMenuContent(DeviceDataViewModel deviceDataVM,bool isPageAccount = true)
        {
            // Same no-application guard as the other add methods.
            if (System.Windows.Application.Current == null)
                return;
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(
            () =>
            {
                lock (addDeviceObject)
                {
                    ProgramCaches programCaches = ProgramCaches.getInstence();
                    HomeMainViewModel mainVM = programCaches.MainWindowVM;

                    // Duplicate check guards command wiring only. iCloud entries get click and
                    // close commands but no detail, restart or shutdown command.
                    var devicetemp = DeviceCollection.ToList();
                    if (devicetemp.Find(d => d.DeviceIdentity == deviceDataVM.DeviceIdentity) == null)
                    {
                        deviceDataVM.ClickTabCommand = new RelayCommand((param) => this.OnClickTabCommandMethod(deviceDataVM));
                        deviceDataVM.CloseTabCommand = new RelayCommand((param) => this.OnExitTabCommandMethod(deviceDataVM));
                    }

                    // Despite its name, iOSCount here counts existing iCloud account tabs, read
                    // from the live collection rather than a snapshot.
                    int iOSCount = DeviceCollection.Where(device => device.MenuTypeEnum == MenuTabEnum.iCloudAccount).Count();
                    int accountCount = DeviceCollection.Where(device => device.MenuTypeEnum == MenuTabEnum.AddAccount).Count();
                    // An entry that arrives already flagged selected goes straight to index 0,
                    // ahead of every device tab. It skips the positioning, header and current-view
                    // synchronisation below.
                    if (deviceDataVM.SelectDevice)
                    {
                        DeviceCollection.Insert(0, deviceDataVM);
                    }
                    else
                    {
                        // tempIndex becomes the index of the first existing iCloud tab, or stays 0
                        // when there is none.
                        int tempIndex = 0;
                        for (int i = 0; i < DeviceCollection.Count; i++)
                        {
                            if (DeviceCollection[i].MenuTypeEnum == MenuTabEnum.iCloudAccount)
                            {
                                tempIndex = i;
                                break;
                            }
                        }

                        // With no iCloud tab yet, tempIndex 0 is advanced once per iOS or Android
                        // tab, which places the account right after the device block and ahead of
                        // the Wi-Fi entry. Example: 1 iOS, 2 Android and a Wi-Fi tab put it at
                        // index 3. Only an iCloudAccount entry gets the header.
                        if (iOSCount == 0)
                        {
                            if (deviceDataVM.MenuTypeEnum == MenuTabEnum.iCloudAccount)
                            {
                                deviceDataVM.DeviceTypeVisual = System.Windows.Visibility.Visible;
                                deviceDataVM.deviceTypeNameKey = "nav_iCloudAccount";
                                deviceDataVM.DeviceTypeName = LanguageResManager.GetResourceValue("nav_iCloudAccount");
                            }

                            foreach (var device in DeviceCollection)
                            {
                                if (device.MenuTypeEnum == MenuTabEnum.IOSDevice || device.MenuTypeEnum == MenuTabEnum.AndroidDevice)
                                    tempIndex++;
                            }

                            DeviceCollection.Insert(tempIndex, deviceDataVM);
                        }
                        else
                            DeviceCollection.Insert(tempIndex + 1, deviceDataVM);

                        // Only while the iCloud view is showing does the new account become the
                        // selected one. Both branches end with it selected; with more than one
                        // account the others are cleared first. The name key is cleared alongside
                        // setting the literal name, as in the other selection paths.
                        if (mainVM.CurrViewEnum == ControlViewEnum.iCloudView)
                        {
                            var icloudCounts = DeviceCollection.Where(device => device.MenuTypeEnum == MenuTabEnum.iCloudAccount).Count();
                            if (icloudCounts > 1)
                            {
                               foreach (var device in DeviceCollection)
                               {
                                   if (device.MenuTypeEnum == MenuTabEnum.iCloudAccount)
                                   {
                                       device.SelectDevice = false;
                                   }
                               }
                               deviceDataVM.SelectDevice = true;
                            }
                            else
                            {
                                deviceDataVM.SelectDevice = true;
                            }
                            CurrSerialNumber = deviceDataVM.DeviceIdentity;
                            mainVM.selectDeviceNameKey = string.Empty;
                            mainVM.SelDeviceName = deviceDataVM.DeviceName;
                        }
                    }
                    // Unlike AddDeviceToMenuContent, this does not check IsPageBtnEnable before
                    // enabling the selector.
                    if (!programCaches.IsTransfering & DeviceCollection.Count() > 1)
                    {
                        mainVM.SelDeviceEnabled = true;
                        mainVM.NoDeviceCheckBoxArrow = Visibility.Visible;
                        mainVM.MultiDeviceMark = Visibility.Visible;
                    }
                }
            }));
        }

        /// <summary>
        /// 在菜单栏移除设备视图
        /// </summary>
        /// <param name="serialNumber"></param>
        public void RemoveDeviceDataViewModel(string serialNumber)
        {
            // Same no-application guard as the other methods.
            if (System.Windows.Application.Current == null)
                return;
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(
            () =>
            {
                // Linear scan for the first tab with a matching identity; -1 means not found, and
                // the range check below then skips removal.
                int removeIndex = -1;
                for (int i = 0; i < DeviceCollection.Count; i++)
                {
                    if (DeviceCollection[i].DeviceIdentity == serialNumber)
                    {
                        removeIndex = i;
                        break;
                    }
                }
                // Only iOS and Android tabs are removed here. A matching iCloud or Wi-Fi identity
                // is left in place.
                if (removeIndex >= 0 && removeIndex < DeviceCollection.Count)
                {
                    if(DeviceCollection[removeIndex].MenuTypeEnum == MenuTabEnum.IOSDevice)
                           DeviceCollection.RemoveAt(removeIndex);
                    else if (DeviceCollection[removeIndex].MenuTypeEnum == MenuTabEnum.AndroidDevice)
                           DeviceCollection.RemoveAt(removeIndex);
                }
                
                //监测是否存在连接设备，不存在则隐藏WiFi切换菜单
                var devices = DeviceCollection.Where(d => d.MenuTypeEnum == MenuTabEnum.IOSDevice || d.MenuTypeEnum == MenuTabEnum.AndroidDevice || d.MenuTypeEnum == MenuTabEnum.iCloudAccount).ToList();
                // The Wi-Fi entry is dropped once no iOS, Android or iCloud tab remains, so it
                // never stands alone.
                if (devices.Count == 0)
                {
                    DeviceDataViewModel wifiAccount = DeviceCollection.ToList().Find(d => d.MenuTypeEnum == MenuTabEnum.AddWIFiConnect);
                    if (wifiAccount != null)
                        DeviceCollection.Remove(wifiAccount);
                }

                ProgramCaches programCaches = ProgramCaches.getInstence();
                HomeMainViewModel mainVM = programCaches.MainWindowVM;
                // The selector is recomputed only when no transfer is running and this is not the
                // iOS variant. The count includes the Wi-Fi entry, so one device plus Wi-Fi (2)
                // keeps it enabled, while a lone tab collapses it.
                if (!programCaches.IsTransfering && !isiOSVM)
                {
                    if (DeviceCollection.Count() > 1)
                    {
                        mainVM.SelDeviceEnabled = true;
                        mainVM.DeviceCheckBoxVisual = Visibility.Visible;
                        mainVM.NoDeviceCheckBoxArrow = Visibility.Visible;
                        mainVM.MultiDeviceMark = Visibility.Visible;
                    }
                    else
                    {
                        mainVM.SelDeviceEnabled = false;
                        mainVM.DeviceCheckBoxVisual = Visibility.Collapsed;
                        mainVM.NoDeviceCheckBoxArrow = Visibility.Collapsed;
                        mainVM.MultiDeviceMark = Visibility.Collapsed;
                    }
                }
            }));
        }
        #endregion --绑定属性和事件--

        #region --操作方法--

        /// <summary>
        /// 检测是否存在Devices
        /// </summary>
        /// <returns></returns>
        public bool CheckExistDevice()
        {
            // Counts every tab, the Wi-Fi and iCloud entries included, so this is true even when
            // no physical device is connected.
            if (DeviceCollection.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 获取当前选中设备ipod
        /// </summary>
        /// <returns></returns>
        public SyncLibrary.IPod GetCurrDeviceIPod()
        {
            // Returns the iPod of the first iOS tab flagged selected, or null when none is flagged
            // or the collection is empty.
            if (DeviceCollection != null && DeviceCollection.Count > 0)
            {
                DeviceDataViewModel deviceVM = DeviceCollection.ToList().Find(d => d.SelectDevice == true && d.MenuTypeEnum == MenuTabEnum.IOSDevice);
                if (deviceVM != null)
                    return deviceVM._ipod;
            }
            return null;
        }

        /// <summary>
        /// 获取当前选中设备ViewModel
        /// </summary>
        /// <returns></returns>
        public DeviceDataViewModel GetCurrDeviceObject()
        {
            if (DeviceCollection != null && DeviceCollection.Count > 0)
            {
                // Same search as GetCurrDeviceIPod but returns the tab view model itself.
                DeviceDataViewModel deviceVM = DeviceCollection.ToList().Find(d => d.SelectDevice == true && d.MenuTypeEnum == MenuTabEnum.IOSDevice);
                if (deviceVM != null)
                    return deviceVM;
            }
            return null;
        }

        /// <summary>
        /// 获取Android连接设备序列ViewModel
        /// </summary>
        /// <returns></returns>
        public DeviceDataViewModel GetCurrAndroidDeviceObject()
        {
            if (DeviceCollection != null && DeviceCollection.Count > 0)
            {
                // Android counterpart: the first Android tab flagged selected, or null.
                DeviceDataViewModel deviceVM = DeviceCollection.ToList().Find(d => d.SelectDevice == true && d.MenuTypeEnum == MenuTabEnum.AndroidDevice);
                if (deviceVM != null)
                    return deviceVM;
            }
            return null;
        }

        /// <summary>
        /// 根据ARAdb序列返回对应ViewModel对象
        /// </summary>
        /// <param name="seriaNumber"></param>
        /// <returns></returns>
        public ARDeviceInfo GetAndroidDeviceObject(string seriaNumber)
        {
            if (DeviceCollection != null && DeviceCollection.Count > 0)
            {
                // Matches on the Android device's own serial rather than DeviceIdentity, and
                // returns the underlying ARDeviceInfo, not the tab view model.
                DeviceDataViewModel deviceVM = DeviceCollection.ToList().Find(d => d._arDevice.SerialNumber == seriaNumber && d.MenuTypeEnum == MenuTabEnum.AndroidDevice);
                if (deviceVM != null)
                    return deviceVM._arDevice;
            }
            return null;
        }

        /// <summary>
        /// 更改Android连接方式
        /// </summary>
        /// <param name="seriaNumber"></param>
        /// <param name="connectEnum"></param>
        public void UpdateAndroidDeviceType(string seriaNumber, DeviceConnectEnum connectEnum)
        {
            // Does nothing when the collection is empty or no Android tab has that serial.
            if (DeviceCollection != null && DeviceCollection.Count > 0)
            {
                DeviceDataViewModel deviceVM = DeviceCollection.ToList().Find(d => d._arDevice.SerialNumber == seriaNumber && d.MenuTypeEnum == MenuTabEnum.AndroidDevice);
                if (deviceVM != null)
                {
                    // The connection type is changed on the device object held by the tab, and the
                    // tab image is then refreshed to match it.
                    deviceVM._arDevice.ConnectType = connectEnum;
                    deviceVM.SetDeviceImage();
                }
            }
        }

        /// <summary>
        /// 获取当前设备连接IPod索引
        /// </summary>
        /// <returns></returns>
        public string GetCurrDeviceSerialNumber()
        {
            if (DeviceCollection != null && DeviceCollection.Count > 0)
            {
                // Returns the serial from the iPod's device info, not DeviceIdentity; null when no
                // iOS tab is selected or the selected tab has no iPod.
                DeviceDataViewModel deviceVM = DeviceCollection.ToList().Find(d => d.SelectDevice == true && d.MenuTypeEnum == MenuTabEnum.IOSDevice);
                if (deviceVM != null && deviceVM._ipod != null)
                    return deviceVM._ipod.DeviceInfo.SerialNumber;
            }
            return null;
        }

        /// <summary>
        /// 获取除当前设备连接IPod列表
        /// </summary>
        /// <param name="CurrSerialNumber"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<DeviceDataViewModel> GetOtherDeviceDataVM(string CurrSerialNumber)
        {
            // The parameter shadows the CurrSerialNumber field, so the comparison uses the
            // argument. The result is a new list, so changing it does not alter DeviceCollection.
            System.Collections.Generic.List<DeviceDataViewModel> deviceDataViewModels = new System.Collections.Generic.List<DeviceDataViewModel>();

            foreach (DeviceDataViewModel deviceVM in DeviceCollection)
            {
                if (deviceVM.DeviceIdentity != CurrSerialNumber && deviceVM.MenuTypeEnum == MenuTabEnum.IOSDevice)
                {
                    deviceDataViewModels.Add(deviceVM);
                }
            }
            return deviceDataViewModels;
        }

        /// <summary>
        /// 获取除当前设备连接AnIPod列表
        /// </summary>
        /// <param name="CurrSerialNumber"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<DeviceDataViewModel> GetOtherAndroidDeviceDataVM(string CurrSerialNumber)
        {
            // Same as GetOtherDeviceDataVM but keeps Android tabs, compared by DeviceIdentity
            // against the argument.
            System.Collections.Generic.List<DeviceDataViewModel> deviceDataViewModels = new System.Collections.Generic.List<DeviceDataViewModel>();

            foreach (DeviceDataViewModel deviceVM in DeviceCollection)
            {
                if (deviceVM.DeviceIdentity != CurrSerialNumber && deviceVM.MenuTypeEnum == MenuTabEnum.AndroidDevice)
                {
                    deviceDataViewModels.Add(deviceVM);
                }
            }
            return deviceDataViewModels;
        }

        /// <summary>
        /// 获取连接Android设备(Get->it)
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.List<DeviceDataViewModel> GetALLAndroidDeviceDataVM()
        {
            // Every Android tab in collection order, copied into a new list.
            System.Collections.Generic.List<DeviceDataViewModel> deviceDataViewModels = new System.Collections.Generic.List<DeviceDataViewModel>();

            foreach (DeviceDataViewModel deviceVM in DeviceCollection)
            {
                if (deviceVM.MenuTypeEnum == MenuTabEnum.AndroidDevice)
                {
                    deviceDataViewModels.Add(deviceVM);
                }
            }
            return deviceDataViewModels;
        }

        /// <summary>
        /// 清空Devices列表
        /// </summary>
        public void CleanMenuTabContent()
        {
            // Clear raises a single reset notification. It runs on the caller's thread and is not
            // marshalled to the dispatcher like the add and remove methods.
            if (DeviceCollection != null && DeviceCollection.Count > 0)
            {
                DeviceCollection.Clear();
            }
        }

        /// <summary>
        /// 创建ViewModel
        /// </summary>
        /// <param name="ipod"></param>
        /// <returns></returns>
        public DeviceDataViewModel CreateConnectedDeviceData(IPod ipod)
        {
            // DeviceIdentity comes from the iPod's serial, the key every duplicate check and
            // lookup uses. The entry is only created here; a caller must pass it to one of the add
            // methods to show it.
            DeviceDataViewModel deviceData = new DeviceDataViewModel(ipod)
            {
                DeviceName = ipod.DeviceInfo.DeviceName,
                DeviceIdentity = ipod.DeviceInfo.SerialNumber
            };
            return deviceData;
        }

        /// <summary>
        /// 检测是否存在Devices
        /// </summary>
        /// <returns></returns>
        public bool CheckExistIOSDevice()
        {
            if (DeviceCollection.Count > 0)
            {
                // Checks only for iOS tabs; the outer Count check just short-circuits the empty
                // case.
                int count = DeviceCollection.Where(device => device.MenuTypeEnum == MenuTabEnum.IOSDevice).Count();
                if (count > 0)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// 获取当前设备连接IPod索引
        /// </summary>
        /// <returns></returns>
        public string GetCurrIOSDeviceSerialNumber()
        {
            if (DeviceCollection != null && DeviceCollection.Count > 0)
            {
                // Unlike GetCurrDeviceSerialNumber, this falls back to the first iOS tab when none
                // is flagged selected. Example: two iOS tabs with neither selected returns the
                // first one's serial; null only when there is no iOS tab or it lacks an iPod.
                var deviceVMItems = DeviceCollection.ToList().Where(d => d.MenuTypeEnum == MenuTabEnum.IOSDevice);
                DeviceDataViewModel deviceVM = null;

                if (deviceVMItems != null && deviceVMItems.Count() > 0)
                {
                    List<DeviceDataViewModel> tempilst = deviceVMItems.ToList();
                    deviceVM = tempilst.Find(device => device.SelectDevice == true);
                    if (deviceVM == null)
                        deviceVM = tempilst.First();
                }

                if (deviceVM != null && deviceVM._ipod != null)
                    return deviceVM._ipod.DeviceInfo.SerialNumber;
            }
            return null;
        }

        /// <summary>
        /// 设置当前选中设备
        /// </summary>
        /// <returns></returns>
        public void SetCurrentSelectedDevice(string seriaNumber)
        {
            // The main window view model is fetched up front because its displayed name is updated
            // once a tab is chosen.
            HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
            if (DeviceCollection != null && DeviceCollection.Count > 0)
            {
                // Lookup by DeviceIdentity across all tab types. An unknown identity clears
                // CurrSerialNumber, while an empty collection leaves it unchanged.
                DeviceDataViewModel deviceVM = DeviceCollection.ToList().Find(c => c.DeviceIdentity == seriaNumber);
                if (deviceVM != null)
                {
                    // Returning early also skips updating the main window's displayed name.
                    if (deviceVM.DeviceIdentity == CurrSerialNumber)
                        return;

                    // deviceVM is itself iOS here, so activeCount is at least 1. With more than
                    // one iOS tab the others are cleared first, which keeps the selection
                    // exclusive within the iOS block.
                    if (deviceVM.MenuTypeEnum == MenuTabEnum.IOSDevice)
                    {
                        int activeCount = DeviceCollection.Where(device => device.MenuTypeEnum == MenuTabEnum.IOSDevice).Count();
                        if (activeCount > 1)
                        {
                            foreach (var device in DeviceCollection)
                            {
                                if (device.MenuTypeEnum == MenuTabEnum.IOSDevice)
                                {
                                    device.SelectDevice = false;
                                }
                            }
                            deviceVM.SelectDevice = true;
                        }
                        else if (activeCount == 1)
                        {
                            deviceVM.SelectDevice = true;
                        }
                    }
                    else if (deviceVM.MenuTypeEnum == MenuTabEnum.iCloudAccount)
                    {
                        // Same exclusive selection as the iOS branch, applied within the iCloud
                        // block.
                        int activeCount = DeviceCollection.Where(device => device.MenuTypeEnum == MenuTabEnum.iCloudAccount).Count();
                        if (activeCount > 1)
                        {
                            foreach (var device in DeviceCollection)
                            {
                                if (device.MenuTypeEnum == MenuTabEnum.iCloudAccount)
                                {
                                    device.SelectDevice = false;
                                }
                            }
                            deviceVM.SelectDevice = true;
                        }
                        else if (activeCount == 1)
                        {
                            deviceVM.SelectDevice = true;
                        }
                    }
                    else if(deviceVM.MenuTypeEnum == MenuTabEnum.AndroidDevice && !deviceVM.SelectDevice)
                    {
                        // An Android tab is only flagged; other Android tabs keep their flags,
                        // unlike the iOS and iCloud branches.
                        deviceVM.SelectDevice = true;
                    }
                    // The name key is cleared alongside setting the literal device name, and
                    // CurrSerialNumber then follows the chosen tab.
                    mainVM.selectDeviceNameKey = string.Empty;
                    mainVM.SelDeviceName = deviceVM.DeviceName;
                    CurrSerialNumber = deviceVM.DeviceIdentity;
                }
                else
                    CurrSerialNumber = "";
            }
        }

        /// <summary>
        /// 创建ViewModel
        /// </summary>
        /// <param name="ARDevice"></param>
        /// <returns></returns>
        public DeviceDataViewModel CreateConnectedDeviceData(ARDeviceInfo ARDevice)
        {
            // Android counterpart of the iOS factory: DeviceIdentity is the device serial, and the
            // caller must add the entry to show it.
            DeviceDataViewModel deviceData = new DeviceDataViewModel(ARDevice)
            {
                DeviceName = ARDevice.DeviceName,
                DeviceIdentity = ARDevice.SerialNumber
            };
            return deviceData;
        }

        /// <summary>
        /// 检测是否存在Devices
        /// </summary>
        /// <returns></returns>
        public bool CheckExistAndroidDevice()
        {
            if (DeviceCollection.Count > 0)
            {
                // Checks only for Android tabs; an empty collection returns false directly.
                int count = DeviceCollection.Where(device => device.MenuTypeEnum == MenuTabEnum.AndroidDevice).Count();
                if (count > 0)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// 获取Android设备连接序列
        /// </summary>
        /// <returns></returns>
        public string GetCurrAndroidDeviceSerialNumber()
        {
            if (DeviceCollection != null && DeviceCollection.Count > 0)
            {
                // Falls back to the first Android tab when none is flagged selected, mirroring
                // GetCurrIOSDeviceSerialNumber; null when there is none or it has no device
                // object.
                var deviceVMItems = DeviceCollection.ToList().Where(d => d.MenuTypeEnum == MenuTabEnum.AndroidDevice);
                DeviceDataViewModel deviceVM = null;

                if (deviceVMItems != null && deviceVMItems.Count() > 0)
                {
                    List<DeviceDataViewModel> tempilst = deviceVMItems.ToList();
                    deviceVM = tempilst.Find(device => device.SelectDevice == true);
                    if (deviceVM == null)
                        deviceVM = tempilst.First();
                }

                if (deviceVM != null && deviceVM._arDevice != null)
                    return deviceVM._arDevice.SerialNumber;
            }
            return null;
        }

        /// <summary>
        /// 设置当前选中设备Android
        /// </summary>
        /// <returns></returns>
        public void SetCurrentAndriodDevice()
        {
            HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;
            if (DeviceCollection != null && DeviceCollection.Count > 0)
            {
                // Looks only for an Android tab that is already flagged selected. When there is
                // none, CurrSerialNumber is cleared and the main window is left untouched.
                DeviceDataViewModel deviceVM = DeviceCollection.ToList().Find(c => c.MenuTypeEnum == MenuTabEnum.AndroidDevice && c.SelectDevice == true);
                if (deviceVM != null)
                {
                    if (!deviceVM.SelectDevice)
                        deviceVM.SelectDevice = true;

                    // The displayed name and CurrSerialNumber follow the selected Android tab.
                    mainVM.selectDeviceNameKey = string.Empty;
                    mainVM.SelDeviceName = deviceVM.DeviceName;
                    CurrSerialNumber = deviceVM.DeviceIdentity;

                    // More than one tab of any type, the Wi-Fi entry included, shows the selector
                    // arrow and mark. It is enabled only if page buttons are enabled; a single tab
                    // collapses and disables it.
                    if (DeviceCollection.Count() > 1)
                    {
                        if(mainVM.IsPageBtnEnable)
                          mainVM.SelDeviceEnabled = true;
                        mainVM.NoDeviceCheckBoxArrow = Visibility.Visible;
                        mainVM.MultiDeviceMark = Visibility.Visible;
                    }
                    else
                    {
                        mainVM.SelDeviceEnabled = false;
                        mainVM.NoDeviceCheckBoxArrow = Visibility.Collapsed;
                        mainVM.MultiDeviceMark = Visibility.Collapsed;
                    }
                }
                else
                    CurrSerialNumber = "";
            }
        }
        #endregion --操作方法--

        #region --事件处理--
        /// <summary>
        /// 响应按钮动作
        /// </summary>
        /// <param name="deviceVMItem"></param>
        private void OnClickRestartCommandMethod(DeviceDataViewModel deviceVMItem)
        {
            // Acts only on tabs that carry an iPod with a connected phone object; anything else is
            // ignored silently.
            if (deviceVMItem != null && deviceVMItem._ipod != null)
            {
                IPhone iPhone = deviceVMItem._ipod.iPhoneObject;
                if (iPhone != null)
                {
                    // Nothing is sent to the device unless the user confirms the yes/no dialog.
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("RestartConfirmMsg"), ButtonType.YesNO, false, ""))
                    {
                        // true requests a restart (the shutdown handler passes false). The restart
                        // connection is closed only when that request succeeds.
                        if (iPhone.InitRestartDeviceSpringBoard(true))
                        {
                            iPhone.CloseRestartDeviceconnect();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 响应按钮动作
        /// </summary>
        /// <param name="deviceVMItem"></param>
        private void OnClickShutdownCommandMethod(DeviceDataViewModel deviceVMItem)
        {
            if (deviceVMItem != null && deviceVMItem._ipod != null)
            {
                IPhone iPhone = deviceVMItem._ipod.iPhoneObject;
                if (iPhone != null)
                {
                    if (ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("ShutdownConfirmMsg"), ButtonType.YesNO, false, ""))
                    {
                        // Same flow as restart, with false selecting shutdown.
                        if (iPhone.InitRestartDeviceSpringBoard(false))
                        {
                            iPhone.CloseRestartDeviceconnect();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 安卓菜单栏Tab响应按钮动作
        /// </summary>
        /// <param name="deviceVMItem"></param>
        private void OnClickTabCommandMethod(DeviceDataViewModel deviceVMItem)
        {
            if (deviceVMItem == null)
                return;
            ProgramCaches programCaches = ProgramCaches.getInstence();
            HomeMainViewModel mainVM = programCaches.MainWindowVM;
            // The Wi-Fi tab opens the connection window and returns before the menu is closed or
            // any selection changes.
            if (deviceVMItem.MenuTypeEnum == MenuTabEnum.AddWIFiConnect)
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(
                    () =>
                    {
                        ToolsHelperView.OpenTipsWindow(new ConnectView(true), "wificonnect");
                    }));
                }
                return;
            }
            // The menu is closed before the redundancy check, so clicking the current tab still
            // dismisses it.
            mainVM.CloseMenu();
            if (CurrSerialNumber == deviceVMItem.DeviceIdentity)
                return;
            // CurrSerialNumber is updated before the view switch so code run during the switch
            // sees the new device.
            CurrSerialNumber = deviceVMItem.DeviceIdentity;

            if (deviceVMItem.MenuTypeEnum == MenuTabEnum.AndroidDevice)
            {
                // Android selection is made exclusive only when the clicked tab was not already
                // flagged.
                if (!deviceVMItem.SelectDevice)
                {
                    foreach (var device in DeviceCollection)
                    {
                        if (device.MenuTypeEnum == MenuTabEnum.AndroidDevice)
                        {
                            device.SelectDevice = false;
                        }
                    }
                    deviceVMItem.SelectDevice = true;
                }
                if (programCaches.MainWindowObject != null)
                {
                    // Checks the navigation bar's Android button so the navigation state matches
                    // the view being shown.
                    programCaches.MainWindowObject.navBtnControl.androidBtn.IsChecked = true;
                }
                // Version, brand and model are copied into the shared CommonInfo singleton before
                // the Android view is switched in.
                CommonInfo.GetInstance().DeviceVersion = deviceVMItem._arDevice.DeviceBaseData.androidVersion;    
                CommonInfo.GetInstance().Brand = deviceVMItem._arDevice.DeviceBaseData.deviceBrand;
                CommonInfo.GetInstance().DeviceMod = deviceVMItem._arDevice.DeviceBaseData.deviceModel;
				mainVM.SwitchContentControlView(ControlViewEnum.AndroidView.ToString());
            }
            else if (deviceVMItem.MenuTypeEnum == MenuTabEnum.IOSDevice)
            {
                // The iOS detail flag is reset only when moving to a tab that was not already
                // selected; the iOS selection is then made exclusive unconditionally.
                if (!deviceVMItem.SelectDevice)
                {
                    mainVM.IsIOSDetailUI = false;
                }

                foreach (var device in DeviceCollection)
                {
                    if (device.MenuTypeEnum == MenuTabEnum.IOSDevice)
                    {
                        device.SelectDevice = false;
                    }
                }
                deviceVMItem.SelectDevice = true;
                mainVM.SwitchContentControlView(ControlViewEnum.DeviceView.ToString());
            }
            // For iCloud tabs no view switch happens above; only CurrSerialNumber, the capacity
            // scale and the displayed name change.
            mainVM.selectDeviceNameKey = string.Empty;
            mainVM.CurrUseCapacityScale = deviceVMItem.UseCapacityScale;
            mainVM.SelDeviceName = deviceVMItem.DeviceName;
        }

        /// <summary>
        /// 安卓菜单栏操作making
        /// </summary>
        /// <param name="deviceVMItem"></param>
        private void OnExitTabCommandMethod(DeviceDataViewModel deviceVMItem)
        {
            // Closing a tab delegates to RemoveDeviceTabContent, which hands the disconnect to the
            // owning view model instead of removing the tab here.
            RemoveDeviceTabContent(deviceVMItem);
        }

        /// <summary>
        /// 响应按钮动作
        /// </summary>
        /// <param name="deviceVMItem"></param>
        private void OnDetailTabCommandMethod(DeviceDataViewModel deviceVMItem)
        {
            // Needs an iPod with device info; Android and iCloud tabs return here.
            if (deviceVMItem == null)
                return;
            IPod ipod = deviceVMItem._ipod;
            if (ipod == null || ipod.DeviceInfo == null)
                return;
            string serialNumber = ipod.DeviceInfo.SerialNumber;
            // The window's Tag holds the serial, and its data context is a details view model that
            // keeps a back reference to the window.
            DeviceDetails deviceDetails = new DeviceDetails();
            deviceDetails.ipod = ipod;
            deviceDetails.Tag = serialNumber;
            DeviceDetailsViewModel deviceDetailsVM = new DeviceDetailsViewModel(deviceVMItem);
            deviceDetails.DataContext = deviceDetailsVM;
            deviceDetailsVM.DeviceView = deviceDetails;
            // Items are loaded before the window opens, so the dialog shows populated data.
            deviceDetailsVM.FindItems();
            ProgramCaches ProgramCaches = ProgramCaches.getInstence();
            // With an owner set the dialog centres on the main window; otherwise it uses its
            // default placement.
            if (ProgramCaches.MainWindowObject != null)
            {
                deviceDetails.Owner = ProgramCaches.MainWindowObject;
                deviceDetails.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            // ShowDialog blocks the calling command until the user closes the details window.
            deviceDetails.ShowDialog();
        }

        /// <summary>
        /// 移除根据视图
        /// </summary>
        public void RemoveDeviceTabContent(DeviceDataViewModel deviceVMItem)
        {
            // The tab is not removed from DeviceCollection here; removal is left to the disconnect
            // handlers called below.
            if (deviceVMItem == null)
                return;
            if (DeviceCollection == null || DeviceCollection.Count == 0)
                return;

            ProgramCaches programCaches = ProgramCaches.getInstence();
            HomeMainViewModel mainVM = programCaches.MainWindowVM;

            // iOS tabs go through the main window's close-connected handler, keyed by the iPod
            // serial.
            if (deviceVMItem.MenuTypeEnum == MenuTabEnum.IOSDevice)
            { 
                mainVM.OnMonitorCloseConnected(deviceVMItem._ipod.DeviceInfo.SerialNumber, null);
            }
            else if (deviceVMItem.MenuTypeEnum == MenuTabEnum.AndroidDevice)
            {
                // An Android disconnect is forwarded only when the cached Android view is a
                // MoveToiOSControl with the matching view model; otherwise nothing happens for
                // Android.
                UserControl userControl = AndroidTransfer.Utilities.ViewCaches.CacheControlManger.getInstence().GetContentControl(ControlViewEnum.AndroidView);
                if (userControl != null && userControl is MoveToiOSControl)
                {
                    MoveToiOSViewModel viewModel = ((MoveToiOSControl)userControl).DataContext as MoveToiOSViewModel;
                    if (viewModel != null)
                        viewModel.deviceMonitor_ARDeviceDisconnectEvent(deviceVMItem._arDevice);
                }
            }
            // The popup operate menu is closed afterwards for every menu type.
            programCaches.MainWindowObject.ClosePopupOperateMenu();
        }

        /// <summary>
        /// 关闭设备视图切换
        /// </summary>
        public void RemoveDeviceSwitchContent(DeviceDataViewModel deviceVMItem)
        {
            if (deviceVMItem == null)
                return;
            if (DeviceCollection == null || DeviceCollection.Count == 0)
                return;

            // Finds the tab of the same menu type that is currently flagged selected.
            var deviceToggles = DeviceCollection.ToList();
            DeviceDataViewModel currDeviceVM = deviceToggles.Find(d => d.SelectDevice && d.MenuTypeEnum == deviceVMItem.MenuTypeEnum);

            HomeMainViewModel mainVM = ProgramCaches.getInstence().MainWindowVM;

            string serialNumber = deviceVMItem.DeviceIdentity;
            // "-1" stands for no selected tab, so any real identity compares unequal and the
            // switch below runs.
            string currSerialNumber = currDeviceVM != null ? currDeviceVM.DeviceIdentity : "-1";

            // The passed tab is flagged selected without clearing the previous one. Example: with
            // A selected and B passed, both end up flagged, and first-match lookups return
            // whichever comes first.
            if (serialNumber != currSerialNumber)
            {
                deviceVMItem.SelectDevice = true;
                // A tab without a visible header gets one, always with the iOS group label
                // whatever its menu type.
                if (deviceVMItem.DeviceTypeVisual == System.Windows.Visibility.Collapsed)
                {
                    deviceVMItem.DeviceTypeVisual = System.Windows.Visibility.Visible;
                    deviceVMItem.deviceTypeNameKey = "nav_IOSDevcie";
                    deviceVMItem.DeviceTypeName = LanguageResManager.GetResourceValue("nav_IOSDevcie");
                }

                // The view switches to the device view only from the device view or the no-connect
                // view; in other views just the flags change.
                if (mainVM.CurrViewEnum == ControlViewEnum.DeviceView || mainVM.CurrViewEnum == ControlViewEnum.NoConnectView)
                {
                    mainVM.selectDeviceNameKey = string.Empty;
                    mainVM.SelDeviceName = deviceVMItem.DeviceName;
                    mainVM.SwitchContentControlView(ControlViewEnum.DeviceView.ToString());
                }
            }
        }

        public delegate void SelectionDeviceChangedHander(DeviceDataViewModel deviceDataVM);

        /// <summary>
        /// Raises the event only when at least one handler is subscribed.
        /// </summary>
        public void OnSelectionDeviceChangedEvent(DeviceDataViewModel deviceDataVM)
        {
            if (SelectionDeviceChangedEvent != null)
            {
                SelectionDeviceChangedEvent(deviceDataVM);
            }
        }
        #endregion --事件处理--
    }
}
