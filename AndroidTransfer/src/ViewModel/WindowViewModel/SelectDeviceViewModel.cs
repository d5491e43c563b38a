/*
 * Prepares the source and target device display for a device-selection window. The constructor
 * takes the current device, device list and target from the TransferAllManagerViewModel passed in,
 * chooses a target name, decides whether a multi-device picker or single-device text is visible,
 * and picks a description string by transfer type. Both device images start as one placeholder;
 * SetDeviceImage later replaces either image with one chosen from the IPod's device type and
 * family. The constructor must therefore run before SetDeviceImage, or the placeholder assignments
 * would overwrite the chosen images.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.AndroidViewModel.OneStepOperate;
using SyncLibrary;
using SyncLibrary.IPodDevice;
using SyncLibrary.IPodDevice.FileSystems;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using System;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    public class SelectDeviceViewModel : ViewModelBase
    {
        /// <summary>
        /// The picker starts collapsed; the constructor always sets this and SingleDeviceText to
        /// opposite values.
        /// </summary>
        private Visibility _multipleDeviceSelect = Visibility.Collapsed;

        /// <summary>
        /// Left at default(Visibility), which is Visible, until the constructor assigns it.
        /// </summary>
        private Visibility _singleDeviceText;

        private string _currentDeviceName = "";
        /// <summary>
        /// current device object
        /// </summary>
        private DeviceDataViewModel _currentDeviceObject;
        /// <summary>
        /// current device image path
        /// </summary>
        private BitmapSource _currentImgPath;
        /// <summary>
        /// target device image path
        /// </summary>
        private BitmapSource _targetImgPath;
        /// <summary>
        /// target device name
        /// </summary>
        private string _targetDeviceName = "";
        /// <summary>
        /// target device object
        /// </summary>
        private DeviceDataViewModel _targetDeviceObject;
        /// <summary>
        /// is select multiple device
        /// </summary>
        public Visibility MultipleDeviceSelect
        {
            get { return _multipleDeviceSelect; }
            set
            {
                _multipleDeviceSelect = value;
                OnPropertyChanged("MultipleDeviceSelect");
            }
        }
        /// <summary>
        /// is single device show text
        /// </summary>
        public Visibility SingleDeviceText
        {
            get { return _singleDeviceText; }
            set
            {
                _singleDeviceText = value;
                OnPropertyChanged("SingleDeviceText");
            }
        }
        /// <summary>
        /// current device object
        /// </summary>
        public DeviceDataViewModel CurrentDeviceObject
        {
            get { return _currentDeviceObject; }
            set
            {
                _currentDeviceObject = value;
                OnPropertyChanged("CurrentDeviceObject");
            }
        }
        /// <summary>
        /// current device name
        /// </summary>
        public string CurrentDeviceName
        {
            get { return _currentDeviceName; }
            set
            {
                _currentDeviceName = value;
                OnPropertyChanged("CurrentDeviceName");
            }
        }
        /// <summary>
        /// target device name
        /// </summary>
        public string TargetDeviceName
        {
            get { return _targetDeviceName; }
            set
            {
                _targetDeviceName = value;
                OnPropertyChanged("TargetDeviceName");
            }
        }
        /// <summary>
        /// current device image path
        /// </summary>
        public BitmapSource CurrentImgPath
        {
            get { return _currentImgPath; }
            set
            {
                _currentImgPath = value;
                base.OnPropertyChanged("CurrentImgPath");
            }
        }
        /// <summary>
        /// target device image path
        /// </summary>
        public BitmapSource TargetImgPath
        {
            get { return _targetImgPath; }
            set
            {
                _targetImgPath = value;
                base.OnPropertyChanged("TargetImgPath");
            }
        }

        /// <summary>
        /// target device object
        /// </summary>
        public DeviceDataViewModel TargetDeviceObject
        {
            get { return _targetDeviceObject; }
            set
            {
                _targetDeviceObject = value;
                OnPropertyChanged("TargetDeviceObject");
            }
        }

        /// <summary>
        /// Set only for the Clone and ContentToDevice transfer types; any other type leaves it
        /// empty.
        /// </summary>
        private string _transferDeviceDescript = "";
        /// <summary>
        /// 文字描述
        /// </summary>
        public string TransferDeviceDescript
        {
            get { return _transferDeviceDescript; }
            set
            {
                _transferDeviceDescript = value;
                OnPropertyChanged("TransferDeviceDescript");
            }
        }

        /// <summary>
        /// Holds an empty collection until the constructor replaces it with the manager's
        /// DeviceList.
        /// </summary>
        private ObservableCollection<DeviceDataViewModel> _deviceList = new ObservableCollection<DeviceDataViewModel>();
        /// <summary>
        /// device list
        /// </summary>
        public ObservableCollection<DeviceDataViewModel> DeviceList
        {
            get { return _deviceList; }
            set
            {
                _deviceList = value;
                base.OnPropertyChanged("DeviceList");
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="toDeviceBase"></param>
        public SelectDeviceViewModel(TransferAllManagerViewModel toDeviceBase)
        {
            if (DeviceList == null)
                return;
            // The current device is copied only when the manager has one; otherwise
            // CurrentDeviceName stays "".
            if (toDeviceBase.CurrentDeviceObject != null)
            {
                CurrentDeviceObject = toDeviceBase.CurrentDeviceObject;
                CurrentDeviceName = CurrentDeviceObject.DeviceName;
            }
            // Both images start from the same placeholder resource; new Uri throws if the resource
            // value is null or not a valid absolute URI, which would fail the constructor.
            CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("CloneProcessiPhone2Img")));
            TargetImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("CloneProcessiPhone2Img")));
            DeviceList = toDeviceBase.DeviceList;
            // A target already set on the manager is taken as the object but does not set
            // TargetDeviceName here; with no target, the first listed device's name is used as a
            // provisional name.
            if (toDeviceBase.TargetDeviceObject != null)
            {
                TargetDeviceObject = toDeviceBase.TargetDeviceObject;
            }
            else
            {
                if (DeviceList.Count > 0)
                {
                    TargetDeviceName = DeviceList.First().DeviceName;
                }
            }
            // More than one device shows the picker; zero or one device shows the single-device
            // text instead.
            if (DeviceList.Count > 1)
            {
                MultipleDeviceSelect = Visibility.Visible;
                SingleDeviceText = Visibility.Collapsed;
            }
            else
            {
                MultipleDeviceSelect = Visibility.Collapsed;
                SingleDeviceText = Visibility.Visible;
            }
            // Find returns the first device flagged IsSelected, and its name overrides the
            // provisional one. Example: list [A, B] with no target and B selected gives "A" first,
            // then "B"; with both selected the name is A's; with none selected the earlier name
            // stays.
            DeviceDataViewModel validDevice = DeviceList.ToList().Find(d => d.IsSelected == true);
            if (validDevice != null)
            {
                TargetDeviceName = validDevice.DeviceName;
            }
            // Clone and ContentToDevice each get their own description resource.
            if (toDeviceBase.transferType == ViewControlViewModel.ContentToPCVM.AllExportTypeEnum.Clone)
            {
                TransferDeviceDescript = LanguageResManager.GetResourceValue("CloneDevice_SelectTargetDevice_Descript");
            }
            else if (toDeviceBase.transferType == ViewControlViewModel.ContentToPCVM.AllExportTypeEnum.ContentToDevice)
            {
                TransferDeviceDescript = LanguageResManager.GetResourceValue("ToDevice_SelectTargetDevice_Descript");
            }
        }

        /// <summary>
        /// isCurrentDevice picks which image is replaced, CurrentImgPath when true or TargetImgPath
        /// when false; the method returns without change when there is no WPF Application object.
        /// </summary>
        public void SetDeviceImage(IPod _ipod,bool isCurrentDevice = true)
        {
            if (Application.Current == null)
                return;
            // An unfrozen BitmapImage belongs to the thread that creates it, so images are built
            // on the dispatcher thread where the bindings read them; Invoke blocks until done.
            Application.Current.Dispatcher.Invoke(() => 
            {
                // Mapping: iPhone in one of the listed families uses IPHonexImg, any other iPhone
                // uses IPHoneImg, iPad uses IPadImg, and every other type uses IPodImg. Example:
                // an iPad with isCurrentDevice false sets TargetImgPath from IPadImg.
                DeviceTypeEnum deviceType = _ipod.DeviceInfo.DeviceType;
                if (deviceType == DeviceTypeEnum.iPhone)
                {
                    // These seven families share one image; an iPhone whose family is not in this
                    // list gets the generic iPhone image.
                    if (_ipod.DeviceInfo.Family == IPodFamily.iPhoneX ||
                        _ipod.DeviceInfo.Family == IPodFamily.iPhoneXS ||
                        _ipod.DeviceInfo.Family == IPodFamily.iPhoneXS_Max||
                        _ipod.DeviceInfo.Family == IPodFamily.iPhoneXR||
                        _ipod.DeviceInfo.Family == IPodFamily.iPhone11||
                        _ipod.DeviceInfo.Family == IPodFamily.iPhone11_Pro||
                        _ipod.DeviceInfo.Family == IPodFamily.iPhone11_Pro_Max)
                    {
                        if (isCurrentDevice)
                        {
                            CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHonexImg")));
                        }
                        else
                        {
                            TargetImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHonexImg")));
                        }
                    }
                    else
                    {
                        if (isCurrentDevice)
                        {
                            CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHoneImg")));
                        }
                        else
                        {
                            TargetImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHoneImg")));
                        }
                    }
                }
                else if (deviceType == DeviceTypeEnum.iPad)
                {
                    if (isCurrentDevice)
                    {
                        CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPadImg")));
                    }
                    else
                    {
                        TargetImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPadImg")));
                    }
                }
                else
                {
                    // Reached by any device type other than iPhone or iPad, so unrecognised types
                    // also show the iPod image.
                    if (isCurrentDevice)
                    {
                        CurrentImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPodImg")));
                    }
                    else
                    {
                        TargetImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPodImg")));
                    }
                }
            });
        }
    }
}
