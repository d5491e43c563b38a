/*
 * Holds the bindable state for one device item in a WPF view: an iOS device (IPod), an Android
 * device (ARDeviceInfo) or an add-connection entry, chosen by which constructor runs. Each
 * non-default constructor sets MenuTypeEnum and the device reference first, then calls
 * SetDeviceImage. That method branches on the tab type to pick an image resource key, loads the
 * image on the UI dispatcher and sizes the clip rectangle. The keys are kept in fields so that the
 * language and theme handlers registered with RadioNotification can resolve names and images again
 * later. Capacity getters read live values from the wrapped device, and UseCapacityScale turns
 * them into a bar length.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CommonModelLibrary.Model;
using ToolsHelper.SysLog;
using Microsoft.Expression.Drawing;
using AndroidTransfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel;
using SyncLibrary;
using ToolsHelper;
using System.Drawing;

namespace AndroidTransfer.Model
{
    /// <summary>
    /// Change notification comes from ViewModelBase through OnPropertyChanged. Most setters pass
    /// their own property name as a string literal, so renaming a property means updating that
    /// literal too. MenuTypeEnum and DeviceIdentity raise no notification at all.
    /// </summary>
    public class DeviceDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Registers only the type-name language handler. MenuTypeEnum stays None and
        /// SetDeviceImage is not called, so no image or clip size is set.
        /// </summary>
        public DeviceDataViewModel()
        {
            RegistLanguageChangeEvent();
        }

        /// <summary>
        /// Builds the add-connection entry: AddWIFiConnect tab, details collapsed, QR image loaded
        /// by SetDeviceImage.
        /// </summary>
        public DeviceDataViewModel(string typeStr)
        {
            RegistLanguageChangeEvent();
            // MenuTypeEnum must be set before SetDeviceImage runs, because that method branches on
            // it and its setter raises no change event.
            MenuTypeEnum = MenuTabEnum.AddWIFiConnect;
            DetailVisibility = Visibility.Collapsed;
            SetDeviceImage();
            // The singleton holds only a weak reference to this instance through these handlers;
            // each removes itself once the instance has been collected.
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.RadioNotification_UpdateLanguageEvent());
            RadioNotification.getInstence().AddWeakSwitchTheme(this, m => m.radioNotification_SwitchThemeEvent());
        }

        /// <summary>
        /// ipod may be null. In that case the restart and shutdown buttons keep their Collapsed
        /// defaults.
        /// </summary>
        public DeviceDataViewModel(IPod ipod)
        {
            RegistLanguageChangeEvent();
            this.MenuTypeEnum = MenuTabEnum.IOSDevice;
            // _ipod is assigned before SetDeviceImage, which reads its DeviceInfo to choose the
            // image.
            this._ipod = ipod;
            SetDeviceImage();
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.RadioNotification_UpdateLanguageEvent());
            RadioNotification.getInstence().AddWeakSwitchTheme(this, m => m.radioNotification_SwitchThemeEvent());

            if (_ipod != null)
            {
                // The restart and shutdown buttons are shown only when the device info reports an
                // iOS device.
                if (this._ipod.DeviceInfo.IsIosDevice)
                {
                    RestartVisibility = Visibility.Visible;
                    ShutdownVisibility = Visibility.Visible;
                }
            }
        }

        public DeviceDataViewModel(ARDeviceInfo ARDevice)
        {
            RegistLanguageChangeEvent();
            MenuTypeEnum = MenuTabEnum.AndroidDevice;
            // _arDevice must be set before SetDeviceImage, which reads its ConnectType to pick the
            // Wi-Fi or cable image.
            _arDevice = ARDevice;
            DetailVisibility = Visibility.Collapsed;
            SetDeviceImage();
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.RadioNotification_UpdateLanguageEvent());
            RadioNotification.getInstence().AddWeakSwitchTheme(this, m => m.radioNotification_SwitchThemeEvent());
        }

        /// <summary>
        /// Every constructor calls this, so each instance gets the type-name handler. The three
        /// non-default constructors also add the name and theme handlers.
        /// </summary>
        private void RegistLanguageChangeEvent()
        {
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.DeviceDataViewModel_UpdateLanguageEvent());
        }

        /// <summary>
        /// Resolves the stored key again in the current language and does nothing while the key is
        /// null or empty. deviceTypeNameKey is public and never set in this class, so this handler
        /// has an effect only after a caller assigns it.
        /// </summary>
        private void DeviceDataViewModel_UpdateLanguageEvent()
        {
            if (string.IsNullOrEmpty(deviceTypeNameKey) != true)
                DeviceTypeName = LanguageResManager.GetResourceValue(deviceTypeNameKey);
        }

        /// <summary>
        /// Raises a change for DeviceFreeCapacity so that bindings read the computed getter again.
        /// It then resolves the name from deviceNameKey if one is set; otherwise DeviceName is left
        /// unchanged.
        /// </summary>
        void RadioNotification_UpdateLanguageEvent()
        {
            OnPropertyChanged("DeviceFreeCapacity");
            if (string.IsNullOrEmpty(deviceNameKey) != true)
                DeviceName = LanguageResManager.GetResourceValue(deviceNameKey);
        }
        /// <summary>
        /// Reloads both images from the keys that SetDeviceImage stored. The resource value is
        /// looked up again, so a theme can map the same key to a different image URI. ImageWidth,
        /// ImageHeight and ClipImgRect are not recomputed here.
        /// </summary>
        void radioNotification_SwitchThemeEvent()
        {
            if (string.IsNullOrEmpty(deviceImgPathKey) != true)
                DeviceImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue(deviceImgPathKey)));
            if (string.IsNullOrEmpty(deviceSelImgPathKey) != true)
                DeviceSelImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue(deviceSelImgPathKey)));
        }

        /// <summary>
        /// Written by SetDeviceImage and read by the theme handler to reload the normal image.
        /// </summary>
        public string deviceImgPathKey;
        public string deviceTypeNameKey;
        /// <summary>
        /// Chooses the image by MenuTypeEnum. AndroidDevice picks the Wi-Fi or cable phone image,
        /// AddWIFiConnect picks the QR image, and IOSDevice picks the notched iPhone, plain iPhone,
        /// iPad or iPod image. With tab None nothing is set. Any exception inside is logged and not
        /// rethrown, so properties assigned before the failure keep their new values.
        /// </summary>
        public void SetDeviceImage()
        {
            // Without a running WPF Application there is no dispatcher to run on, so the method
            // returns and leaves every image property unset.
            if (System.Windows.Application.Current == null)
                return;

            // Invoke runs the work synchronously on the UI thread. The caller blocks until the
            // images are created and the bound properties are assigned.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    if (MenuTypeEnum == MenuTabEnum.AndroidDevice)
                    {
                        // Any ConnectType other than WiFi falls through to the plain phone image
                        // in the else branch.
                        if (_arDevice.ConnectType == DeviceConnectEnum.WiFi)
                        {
                            deviceImgPathKey = "MoveToiOSDevicephoneWifiImg";
                            deviceSelImgPathKey = "MoveToiOSDevicephoneWifiImg";
                            DeviceImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MoveToiOSDevicephoneWifiImg")));
                            DeviceSelImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MoveToiOSDevicephoneWifiImg")));
                            // The Thickness order is left, top, right, bottom, so this gives a top
                            // margin of 10 and a right margin of 6.
                            DeviceCheckedThicknessValue = new Thickness(0, 10, 6, 0);
                            // BitmapSource Height and Width are in device-independent units. The
                            // clip rectangle covers the whole image from the origin; for example,
                            // an image 60 wide and 80 high gives Rect(0, 0, 60, 80).
                            ImageHeight = DeviceImgPath.Height;
                            ImageWidth = DeviceImgPath.Width;
                            ClipImgRect = new Rect(0, 0, ImageWidth, ImageHeight);
                        }
                        else
                        {
                            deviceImgPathKey = "MoveToiOSDevicephoneImg";
                            deviceSelImgPathKey = "MoveToiOSDevicephoneImg";
                            DeviceImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MoveToiOSDevicephoneImg")));
                            DeviceSelImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MoveToiOSDevicephoneImg")));
                            DeviceCheckedThicknessValue = new Thickness(0, 10, 6, 0);
                            ImageHeight = DeviceImgPath.Height;
                            ImageWidth = DeviceImgPath.Width;
                            ClipImgRect = new Rect(0, 0, ImageWidth, ImageHeight);
                        }
                    }
                    else if (MenuTypeEnum == MenuTabEnum.AddWIFiConnect)
                    {
                        deviceImgPathKey = "MoveToiOSAddQRConnectImg";
                        deviceSelImgPathKey = "MoveToiOSAddQRConnectImg";
                        DeviceImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MoveToiOSAddQRConnectImg")));
                        DeviceSelImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MoveToiOSAddQRConnectImg")));
                        DeviceCheckedThicknessValue = new Thickness(0, 10, 6, 0);
                        ImageHeight = DeviceImgPath.Height;
                        ImageWidth = DeviceImgPath.Width;
                        ClipImgRect = new Rect(0, 0, ImageWidth, ImageHeight);
                    }
                    else if (MenuTypeEnum == MenuTabEnum.IOSDevice)
                    {
                        // When _ipod is null the type falls back to iPhone.
                        SyncLibrary.IPodDevice.FileSystems.DeviceTypeEnum iosDeviceType = (this._ipod != null ? this._ipod.DeviceInfo.DeviceType : SyncLibrary.IPodDevice.FileSystems.DeviceTypeEnum.iPhone);
                        if (iosDeviceType == SyncLibrary.IPodDevice.FileSystems.DeviceTypeEnum.iPhone)
                        {
                            // Only these seven families get the notched image key; every other
                            // iPhone family gets the plain iPhone image.
                            if (this._ipod.DeviceInfo.Family == SyncLibrary.IPodFamily.iPhoneX ||
                                this._ipod.DeviceInfo.Family == SyncLibrary.IPodFamily.iPhoneXR ||
                                this._ipod.DeviceInfo.Family == SyncLibrary.IPodFamily.iPhoneXS ||
                                this._ipod.DeviceInfo.Family == SyncLibrary.IPodFamily.iPhoneXS_Max ||
                                this._ipod.DeviceInfo.Family == SyncLibrary.IPodFamily.iPhone11 ||
                                this._ipod.DeviceInfo.Family == SyncLibrary.IPodFamily.iPhone11_Pro ||
                                this._ipod.DeviceInfo.Family == SyncLibrary.IPodFamily.iPhone11_Pro_Max)
                            {
                                deviceImgPathKey = "DeviceIphonexImg";
                                deviceSelImgPathKey = "DeviceIphonexImg";
                                DeviceImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceIphonexImg")));
                                DeviceSelImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceIphonexImg")));
                            }
                            else
                            {
                                deviceImgPathKey = "DeviceIphoneImg";
                                deviceSelImgPathKey = "DeviceIphoneImg";
                                DeviceImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceIphoneImg")));
                                DeviceSelImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceIphoneImg")));
                            }
                            // One margin serves both iPhone images. The iPad uses a right margin
                            // of 2 and the iPod a top margin of 4.
                            DeviceCheckedThicknessValue = new Thickness(0, 10, 6, 0);
                        }
                        else if (iosDeviceType == SyncLibrary.IPodDevice.FileSystems.DeviceTypeEnum.iPad)
                        {
                            deviceImgPathKey = "DeviceIpadImg";
                            deviceSelImgPathKey = "DeviceIpadImg";
                            DeviceImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceIpadImg")));
                            DeviceSelImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceIpadImg")));
                            DeviceCheckedThicknessValue = new Thickness(0, 10, 2, 0);
                        }
                        else
                        {
                            // Reached for any iOS device type other than iPhone or iPad.
                            deviceImgPathKey = "DeviceIpodImg";
                            deviceSelImgPathKey = "DeviceIpodImg";
                            DeviceImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceIpodImg")));
                            DeviceSelImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceIpodImg")));
                            DeviceCheckedThicknessValue = new Thickness(0, 4, 6, 0);
                        }
                        // For iOS devices, sizing runs once after the three branches, using
                        // whichever image was loaded.
                        ImageHeight = DeviceImgPath.Height;
                        ImageWidth = DeviceImgPath.Width;
                        ClipImgRect = new Rect(0, 0, ImageWidth, ImageHeight);
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged at info level with its message and stack trace. The
                    // caller gets no signal.
                    LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
                }
            }));
        }

        /// <summary>
        /// Each constructor sets at most one of these two device references. The capacity getters
        /// and image selection read whichever one matches MenuTypeEnum.
        /// </summary>
        public SyncLibrary.IPod _ipod;
        public ARDeviceInfo _arDevice;

        /// <summary>
        /// Stays None for the default constructor, which makes the capacity getters return 0 and
        /// SetDeviceImage do nothing.
        /// </summary>
        private MenuTabEnum _menuTypeEnum = MenuTabEnum.None;
        public MenuTabEnum MenuTypeEnum
        {
            get { return _menuTypeEnum; }
            set { _menuTypeEnum = value; }
        }

        private Visibility _detailVisibility;
        private Visibility _exitVisibility;
        private Visibility _deviceBorderVisual = Visibility.Collapsed;
        public Visibility DeviceBorderVisual
        {
            get { return _deviceBorderVisual; }
            set
            {
                _deviceBorderVisual = value;
                OnPropertyChanged("DeviceBorderVisual");
            }
        }

        public Visibility DetailVisibility
        {
            get { return _detailVisibility; }
            set
            {
                _detailVisibility = value;
                OnPropertyChanged("DetailVisibility");
            }
        }

        public Visibility ExitVisibility
        {
            get { return _exitVisibility; }
            set
            {
                _exitVisibility = value;
                OnPropertyChanged("ExitVisibility");
            }
        }

        /// <summary>
        /// Collapsed by default. Only the IPod constructor makes it visible, and only for iOS
        /// devices.
        /// </summary>
        private Visibility _restartVisibility = Visibility.Collapsed;
        public Visibility RestartVisibility
        {
            get { return _restartVisibility; }
            set
            {
                _restartVisibility = value;
                OnPropertyChanged("RestartVisibility");
            }
        }

        private Visibility _shutdownVisibility = Visibility.Collapsed;
        public Visibility ShutdownVisibility
        {
            get { return _shutdownVisibility; }
            set
            {
                _shutdownVisibility = value;
                OnPropertyChanged("ShutdownVisibility");
            }
        }

        private Visibility _deviceCapacityVisual;

        public Visibility DeviceCapacityVisual
        {
            get { return _deviceCapacityVisual; }
            set
            {
                _deviceCapacityVisual = value;
                OnPropertyChanged("DeviceCapacityVisual");
            }
        }


        private bool _selectDevice;

        public bool SelectDevice
        {
            get { return _selectDevice; }
            set
            {
                _selectDevice = value;
                OnPropertyChanged("SelectDevice");
            }
        }

        private bool _isDeviceDetailEnable;

        public bool IsDeviceDetailEnable
        {
            get { return _isDeviceDetailEnable; }
            set
            {
                _isDeviceDetailEnable = value;
                OnPropertyChanged("IsDeviceDetailEnable");
            }
        }

        private string _deviceIdentity;

        /// <summary>
        /// The setter raises no change event, so a bound view does not see later assignments.
        /// </summary>
        public string DeviceIdentity
        {
            get { return _deviceIdentity; }
            set
            {
                _deviceIdentity = value;
            }
        }

        /// <summary>
        /// Despite its name this holds the decoded bitmap, not a path.
        /// </summary>
        private BitmapSource _deviceImgPath;

        public BitmapSource DeviceImgPath
        {
            get { return _deviceImgPath; }
            set
            {
                _deviceImgPath = value;
                OnPropertyChanged("DeviceImgPath");
            }
        }

        private byte[] _deviceIcon;
        /// <summary>
        /// The setter decodes non-null bytes into a square cropped image and writes it straight to
        /// the backing field of DeviceImgPath. Null bytes load the default icon resource instead.
        /// Only the DeviceIcon change is raised. If decoding fails, the image field becomes null.
        /// </summary>
        public byte[] DeviceIcon
        {
            get { return _deviceIcon; }
            set
            {
                _deviceIcon = value;
                if (_deviceIcon != null)
                {
                    _deviceImgPath = CreateiCloudHeadImg(_deviceIcon);
                }
                else
                {
                    _deviceImgPath = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("AM_iCloudDefault_Icon")));
                }
                OnPropertyChanged("DeviceIcon");
            }
        }

        private BitmapSource _deviceSelImgPath;
        /// <summary>
        /// Private twin of deviceImgPathKey for the selected-state image. It is written by
        /// SetDeviceImage and read by the theme handler.
        /// </summary>
        private string deviceSelImgPathKey;

        public BitmapSource DeviceSelImgPath
        {
            get { return _deviceSelImgPath; }
            set
            {
                _deviceSelImgPath = value;
                OnPropertyChanged("DeviceSelImgPath");
            }
        }

        /// <summary>
        /// When a caller sets this key, each language change replaces DeviceName with the resource
        /// value for it.
        /// </summary>
        public string deviceNameKey;
        private string _deviceName;

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        private long _deviceTotalCapacity = 0;

        /// <summary>
        /// The getter ignores the backing field and computes the value from the wrapped device. It
        /// returns 0 on other tabs or when the device data is missing. The setter only stores the
        /// field and raises a change, which makes bindings call the getter again.
        /// </summary>
        public long DeviceTotalCapacity
        {
            get
            {
                if (MenuTypeEnum == MenuTabEnum.AndroidDevice)
                {
                    if (_arDevice != null && _arDevice.DeviceStorage != null)
                    {
                        // Only the first storage entry is used, and First requires the
                        // DeviceStorage sequence to hold at least one entry.
                        StorageModel storage = _arDevice.DeviceStorage.First();
                        return storage.totalSize;
                    }
                    return 0;
                }
                else if (MenuTypeEnum == MenuTabEnum.IOSDevice)
                {
                    if (_ipod != null && _ipod.DeviceInfo != null)
                    {
                        return _ipod.DeviceInfo.TotalDiskCapacity;
                    }
                    return 0;
                }
                return 0;
            }
            set
            {
                this._deviceTotalCapacity = value;
                OnPropertyChanged("DeviceTotalCapacity");
            }
        }

        private long _deviceFreeCapacity = 0;

        /// <summary>
        /// Same pattern as DeviceTotalCapacity: Android reads the first storage entry's available
        /// value, iOS reads TotalDataAvailable, and other tabs get 0.
        /// </summary>
        public long DeviceFreeCapacity
        {
            get
            {
                if (MenuTypeEnum == MenuTabEnum.AndroidDevice)
                {
                    if (_arDevice != null && _arDevice.DeviceStorage != null)
                    {
                        StorageModel store = _arDevice.DeviceStorage.First();
                        return store.available;
                    }
                    return 0;
                }
                else if (MenuTypeEnum == MenuTabEnum.IOSDevice)
                {
                    if (_ipod != null && _ipod.DeviceInfo != null)
                    {
                        return _ipod.DeviceInfo.TotalDataAvailable;
                    }
                    return 0;
                }
                return 0;
            }
            set
            {
                _deviceFreeCapacity = value;
                OnPropertyChanged("DeviceFreeCapacity");
            }
        }

        private long _diskTotalCapacity = 0;

        public long DiskTotalCapacity
        {
            get { return _diskTotalCapacity; }
            set
            {
                _diskTotalCapacity = value;
                OnPropertyChanged("DiskTotalCapacity");
            }
        }

        private long _deviceSystemCapacity = 0;

        public long DeviceSystemCapacity
        {
            get { return _deviceSystemCapacity; }
            set
            {
                _deviceSystemCapacity = value;
                OnPropertyChanged("DeviceSystemCapacity");
            }
        }

        private long _deviceFree = 0;

        public long DeviceFree
        {
            get { return _deviceFree; }
            set
            {
                _deviceFree = value;
                OnPropertyChanged("DeviceFree");
            }
        }

        /// <summary>
        /// Returns the used fraction rounded to three decimals, times 176. With a total of
        /// 64,000,000,000 and 16,000,000,000 free, 48/64 = 0.75, giving 132. With a total of 3 and
        /// 1 free, 0.6667 rounds to 0.667, giving 117.392.
        /// </summary>
        public double UseCapacityScale
        {
            get
            {
                // Both operands are cast to double, so the division is not integer division, which
                // would truncate every partial fraction to 0.
                double result = Math.Round((double)(this.DeviceTotalCapacity - this.DeviceFreeCapacity) / (double)this.DeviceTotalCapacity, 3) * 176;

                return result;
            }
        }

        /// <summary>
        /// The command properties are assigned from outside this class; none are created here.
        /// </summary>
        private ICommand _clickTabCommand;

        public ICommand ClickTabCommand
        {
            get
            {
                return _clickTabCommand;
            }
            set
            {
                _clickTabCommand = value;
                OnPropertyChanged("ClickTabCommand");
            }
        }


        private ICommand _closeTabCommand;

        public ICommand CloseTabCommand
        {
            get
            { return _closeTabCommand; }
            set
            {
                _closeTabCommand = value;
                OnPropertyChanged("CloseTabCommand");
            }
        }

        private ICommand _detailTabCommand;

        public ICommand DetailTabCommand
        {
            get { return _detailTabCommand; }
            set
            {
                _detailTabCommand = value;
                OnPropertyChanged("DetailTabCommand");
            }
        }

        private ICommand _restartDeviceCommand;
        public ICommand RestartDeviceCommand
        {
            get { return _restartDeviceCommand; }
            set
            {
                _restartDeviceCommand = value;
                OnPropertyChanged("RestartDeviceCommand");
            }
        }

        private ICommand _shutdownDeviceCommand;
        public ICommand ShutdownDeviceCommand
        {
            get { return _shutdownDeviceCommand; }
            set
            {
                _shutdownDeviceCommand = value;
                OnPropertyChanged("ShutdownDeviceCommand");
            }
        }


        private Visibility _deviceTypeVisual = Visibility.Collapsed;
        public Visibility DeviceTypeVisual
        {
            get { return _deviceTypeVisual; }
            set
            {
                _deviceTypeVisual = value;
                OnPropertyChanged("DeviceTypeVisual");
            }
        }


        private string _deviceTypeName;
        public string DeviceTypeName
        {
            get { return _deviceTypeName; }
            set
            {
                _deviceTypeName = value;
                OnPropertyChanged("DeviceTypeName");
            }
        }

        private Thickness _deviceCheckedThicknessValue = new Thickness(0);//设置已选择设备三角的边距
        public Thickness DeviceCheckedThicknessValue
        {
            get { return _deviceCheckedThicknessValue; }
            set
            {
                _deviceCheckedThicknessValue = value;
                OnPropertyChanged("DeviceCheckedThicknessValue");
            }
        }

        private double _imageWidth;
        public double ImageWidth
        {
            get { return _imageWidth; }
            set
            {
                _imageWidth = value;
                OnPropertyChanged("ImageWidth");
            }
        }

        private double _imageHeight;
        public double ImageHeight
        {
            get { return _imageHeight; }
            set
            {
                _imageHeight = value;
                OnPropertyChanged("ImageHeight");
            }
        }

        private double _imageRadiusX;
        public double ImageRadiusX
        {
            get { return _imageRadiusX; }
            set
            {
                _imageRadiusX = value;
                OnPropertyChanged("ImageRadiusX");
            }
        }

        private double _imageRadiusY;
        public double ImageRadiusY
        {
            get { return _imageRadiusY; }
            set
            {
                _imageRadiusY = value;
                OnPropertyChanged("ImageRadiusY");
            }
        }

        /// <summary>
        /// Stays empty until SetDeviceImage sizes it to the loaded image.
        /// </summary>
        private Rect _clipImgRect = new Rect(0, 0, 0, 0);
        public Rect ClipImgRect
        {
            get { return _clipImgRect; }
            set
            {
                _clipImgRect = value;
                OnPropertyChanged("ClipImgRect");
            }
        }

        private Visibility visibilityExist = Visibility.Collapsed;
        public Visibility VisibilityExist
        {
            get { return visibilityExist; }
            set
            {
                visibilityExist = value;
                OnPropertyChanged("VisibilityExist");
            }
        }

        private Visibility visibilityAddIMG = Visibility.Collapsed;
        public Visibility VisibilityAddIMG
        {
            get { return visibilityAddIMG; }
            set
            {
                visibilityAddIMG = value;
                OnPropertyChanged("VisibilityAddIMG");
            }
        }

        private Visibility visibilityLine = Visibility.Collapsed;
        public Visibility VisibilityLine
        {
            get { return visibilityLine; }
            set
            {
                visibilityLine = value;
                OnPropertyChanged("VisibilityLine");
            }
        }

        /// <summary>
        /// Create iCloud Head Img
        /// </summary>
        private BitmapSource CreateiCloudHeadImg(byte[] imageData)
        {
            // Decodes the bytes, crops a centred square, encodes it as JPEG and decodes that again
            // into the returned bitmap. It returns null on any exception.
            BitmapSource desImg = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(imageData))
                {
                    BitmapImage imgTemp = new BitmapImage();
                    imgTemp.BeginInit();//开始
                    imgTemp.StreamSource = ms;//图片的源
                    // DecodePixelWidth makes the decoder scale the image to 40 pixels wide,
                    // keeping its aspect ratio.
                    imgTemp.DecodePixelWidth = 40;
                    imgTemp.EndInit();//结束
                    // If the decoded width still exceeds 40, the image is decoded again from the
                    // same stream without the width limit.
                    if (imgTemp.PixelWidth > 40)
                    {
                        imgTemp = new BitmapImage();
                        imgTemp.BeginInit();
                        imgTemp.StreamSource = ms;
                        imgTemp.EndInit();
                    }
                    Int32Rect rect = new Int32Rect();
                    // A landscape image is cropped around its horizontal centre. For 60x40, (60 -
                    // 40) / 2 = 10 gives X = 10 and a 40x40 square. The subtraction is integer
                    // division, so 61x40 also gives 10.
                    if (imgTemp.PixelWidth > imgTemp.PixelHeight)
                    {
                        double temp = (imgTemp.PixelWidth - imgTemp.PixelHeight) / 2;
                        rect.X = Convert.ToInt32(temp);
                        rect.Y = 0;
                        rect.Width = Convert.ToInt32(imgTemp.PixelHeight);
                        rect.Height = Convert.ToInt32(imgTemp.PixelHeight);
                    }
                    else
                    {
                        // A portrait or square image is cropped around its vertical centre. A
                        // square image gives Y = 0 and keeps the whole image.
                        double temp = (imgTemp.PixelHeight - imgTemp.PixelWidth) / 2;
                        rect.X = 0;
                        rect.Y = Convert.ToInt32(temp);
                        rect.Width = Convert.ToInt32(imgTemp.PixelWidth);
                        rect.Height = Convert.ToInt32(imgTemp.PixelWidth);
                    }
                    // Row length in bytes comes from the source pixel format. At 32 bits per pixel
                    // and a width of 40, the stride is 160 and the pixel buffer holds 40 × 160 =
                    // 6400 bytes.
                    int stride = imgTemp.Format.BitsPerPixel * rect.Width / 8;
                    byte[] pixels = new byte[rect.Height * stride];
                    imgTemp.CopyPixels(rect, pixels, stride, 0);
                    // The copied pixels are wrapped as Bgr32 with dpi values of 0, no palette and
                    // the same stride used for the copy.
                    BitmapSource bitmapS = BitmapSource.Create(rect.Width, rect.Height, 0, 0, System.Windows.Media.PixelFormats.Bgr32, null, pixels, stride);
                    // The cropped frame is encoded to JPEG in memory, and the returned bitmap is
                    // built from that byte array rather than from ms.
                    JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
                    jpegEncoder.Frames.Add(BitmapFrame.Create(bitmapS));
                    using (MemoryStream output = new MemoryStream())
                    {
                        jpegEncoder.Save(output);
                        desImg = ImageHelper.ConvertBytesToBitmapSource(output.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in decoding, cropping or encoding ends here. The null result is
                // stored by the DeviceIcon setter.
                desImg = null;
                LogMessager.WriteInfo("Create iCloud Head Image Exception:" + ex.Message);
            }
            return desImg;
        }

        /// <summary>
        /// 获取设备全名
        /// </summary>
        /// <returns></returns>
        public string GetFullDeviceName()
        {
            // An empty name is written back as "Unknown", which also raises the DeviceName change.
            if (string.IsNullOrEmpty(DeviceName))
            {
                DeviceName = "Unknown";
            }
            string nameStr = "";
            // The matching is case-sensitive and tries the capitalised spellings first. Only the
            // first spelling found is removed, though Replace removes every occurrence of that
            // spelling.
            string[] namers = new string[] { "iPhone", "iPad", "iPod", "iphone", "ipad", "ipod" };
            foreach (string namer in namers)
            {
                if (DeviceName.Contains(namer))
                {
                    nameStr = DeviceName.Replace(namer, "");
                    break;
                }
            }
            // If the removal leaves nothing, because the name was only the model word, the full
            // name is used instead.
            if (string.IsNullOrEmpty(nameStr))
            {
                nameStr = DeviceName;
            }
            string fullNameStr = "";
            // Requires _ipod and its DeviceInfo to be set, so this suits only instances built from
            // an IPod.
            SyncLibrary.IPodDevice.FileSystems.DeviceTypeEnum type = this._ipod.DeviceInfo.DeviceType;
            if (type == SyncLibrary.IPodDevice.FileSystems.DeviceTypeEnum.iPhone)
            {
                // The suffix uses a typographic right single quotation mark, not an ASCII
                // apostrophe.
                fullNameStr = nameStr + "’s iPhone";
            }
            else if (type == SyncLibrary.IPodDevice.FileSystems.DeviceTypeEnum.iPad)
            {
                fullNameStr = nameStr + "’s iPad";
            }
            else
            {
                fullNameStr = nameStr + "’s iPod touch";
            }
            return fullNameStr;
        }

        /// <summary>
        /// Returns true only on the IOSDevice tab with a non-null device and device info reporting
        /// iOS. Every other case, including Android and add-connection entries, returns false.
        /// </summary>
        public bool isCheckDeviceiOS()
        {
            if (MenuTypeEnum == MenuTabEnum.IOSDevice)
            {
                if (_ipod == null)
                {
                    return false;
                }
                if (_ipod.DeviceInfo == null)
                {
                    return false;
                }
                return _ipod.DeviceInfo.IsIosDevice;
            }
            return false;
        }
    }
}
