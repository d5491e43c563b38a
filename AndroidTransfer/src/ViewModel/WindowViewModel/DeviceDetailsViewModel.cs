/*
 * Builds what a device details window shows for a connected device: labeled info rows, a device
 * picture, a free/total storage sentence, and a colored storage bar with a legend. The constructor
 * runs the image, info and capacity loaders in order, and only when the device data carries a
 * device object. iOS devices also get extra rows from a background thread, which adds each row
 * through the UI dispatcher. FindItems must be called after construction: it finds the device's
 * menu view model through shared caches, adds item sizes into per-category buckets, then appends
 * "other" and "free" buckets. It then turns each bucket into a bar segment and legend entry scaled
 * to a width of 644, with sizes converted to KB/MB/GB text by GetEndString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;
using SyncLibrary;
using IPhoneConnector;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.Utilities.ViewCaches;
using AndroidTransfer.ViewModel.ControlViewModel;
using AndroidTransfer.ViewModel.ViewControlViewModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    /// <summary>
    /// 设备详情页面
    /// </summary>
    public class DeviceDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// Window this view model belongs to; it is only stored and returned through DeviceView.
        /// </summary>
        private AndroidTransfer.View.WindowView.DeviceDetails _deviceView =null;

        /// <summary>
        /// 设备详情view
        /// </summary>
        public AndroidTransfer.View.WindowView.DeviceDetails DeviceView
        {
            get
            {
                return _deviceView;
            }
            set
            {
                _deviceView = value;
            }
        }
        /// <summary>
        /// Counts the buckets that CreateControl has turned into a segment and legend entry.
        /// Zero-size buckets are not counted. The first counted bucket gets rounded left corners,
        /// and from the fifth on each legend entry gets a top margin. FindItems does not reset it.
        /// </summary>
        private int CreatControlContent;

        /// <summary>
        /// ipad接口
        /// </summary>
        private IPhone _iphone = null;

        /// <summary>
        /// ipad接口
        /// </summary>
        public SyncLibrary.IPod podObj;
        /// <summary>
        /// Receives the unit text from GetEndString through its ref parameter. Callers copy it
        /// right after each call, because the next call overwrites it.
        /// </summary>
        private string endString=null;
        //存储掉的单位
        private DiskSpace _diskSpace; //DiskSpace
        /// <summary>
        /// 条信息
        /// </summary>
        private System.Windows.Controls.WrapPanel _colorBarExplain = new System.Windows.Controls.WrapPanel();
        /// <summary>
        /// Holds the legend entries that CreateControl adds, one ColorMessageControl per bucket
        /// with a nonzero size.
        /// </summary>
        public System.Windows.Controls.WrapPanel ColorBarExplain
        {
            get
            {
                return _colorBarExplain;
            }
            set
            {
                _colorBarExplain = value;
            }
        }
        private List<System.Windows.Controls.Grid> _colorBar = new List<System.Windows.Controls.Grid>();
        /// <summary>
        /// Grids that make up the storage bar, in DiskSpaceList order. The free-space bucket gets a
        /// grid only if it is the first nonzero bucket. Adding items to the list raises no change
        /// notification; only assigning a new list through the setter does.
        /// </summary>
        public List<System.Windows.Controls.Grid> ColorBar
        {
            get
            {
                return _colorBar;
            }
            set
            {
                _colorBar = value;
                this.OnPropertyChanged("ColorBar");
            }
        }


        //获取设备数据模型
        public DeviceDataViewModel _deviceVMItem;
        /// <summary>
        /// Sum of the segment widths from GetControlWidth, taken before the 2.0 minimum is applied.
        /// FindItems compares it with 644 to decide whether to shrink every segment.
        /// </summary>
        private double totalControlWidth = 0;
        /// <summary>
        /// Total capacity in whole GB, snapped by GetTotalCapacity to 1, 2, 4, ... 128 when in that
        /// range. It is multiplied back by 1024^3 wherever a byte count is needed.
        /// </summary>
        private int diskTotalCapacity;
        /// <summary>
        /// Used bytes, computed in LoadDeviceCapacity as total minus free.
        /// </summary>
        private long diskUsedCapacity;
        /// <summary>
        /// Free bytes, as the device reports them in TotalDataAvailable.
        /// </summary>
        private long diskFreeCapacity;

        //窗口高
        private double _windowHeight;
        

        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public double WindowHeight
        {
            get
            {
                return _windowHeight;
            }
            set
            {
                _windowHeight = value;
                this.OnPropertyChanged("WindowHeight");
            }
        }
        /// <summary>
        /// 构造
        /// </summary>
        public DeviceDetailsViewModel(DeviceDataViewModel deviceVMItem)
        {
            // With a null argument, or one whose _ipod is null, nothing is loaded: no picture, no
            // info rows and no capacity text.
            _deviceVMItem = deviceVMItem;
            if (deviceVMItem == null) return;
            SyncLibrary.IPod device = deviceVMItem._ipod;

                if (device != null)
                {
                    // podObj and _iphone must be set before the loaders, because each loader reads
                    // them. GetDiskImage finishes synchronously on the dispatcher; the extra iOS
                    // rows arrive later from a background thread.
                    podObj = device;
                    _iphone = podObj.iPhoneObject;
                    GetDiskImage();
                    LoadDeviceDetailedInfo();
                    LoadDeviceCapacity();
                }
        }

        /// <summary>
        /// 设备详细信息观察对象
        /// </summary>
        private ObservableCollection<DeviceDetailedModel> _detailedDatas = new ObservableCollection<DeviceDetailedModel>();
        /// <summary>
        /// 设备详细信息观察对象
        /// </summary>
        public ObservableCollection<DeviceDetailedModel> DetailedDatas
        {
            get
            {
                return _detailedDatas;
            }
            set
            {
                _detailedDatas = value;
                this.OnPropertyChanged("DetailedDatas");
            }
        }
        /// <summary>
        /// 加载基本信息
        /// </summary>
        public void LoadDeviceDetailedInfo()
        {
            // Resets the list to the three base rows first, so the name row exists before the
            // background thread can refresh its text.
            CreateBaseDetailed();
            if (podObj.DeviceInfo.IsIosDevice)
            {
                ExtrackIosDeviceInfo();
            }
        }

        /// <summary>
        /// 单独线程获取设备详细信息并加载
        /// </summary>
        private void ExtrackIosDeviceInfo()
        {
            // Querying the device runs on a new thread so the caller is not blocked. The thread is
            // created without IsBackground, so it is a foreground thread and keeps the process
            // alive until it finishes.
            new Thread(new ThreadStart(() =>
            {
                // The query result is a flat map of key to value; each usable entry becomes one
                // row, except DeviceName.
                System.Collections.Generic.Dictionary<string, object> diction = _iphone.GetDeviceDetailedDatas();
                // A null or empty result adds nothing, so only the base rows remain.
                if (diction!=null&&diction.Count>0)
                {

                    foreach (KeyValuePair<string, object> item in diction)
                    {
                        // Entries whose value is null or prints as an empty string are skipped, so
                        // no blank rows appear.
                        if (item.Value!=null && !string.IsNullOrEmpty(item.Value.ToString()))
                        {
                            switch (item.Key)
                            {
                                // DeviceName is not added a second time. Instead it updates the
                                // value of the row that CreateBaseDetailed created. That update is
                                // made from this worker thread through the kept detailedName
                                // object.
                                case "DeviceName":
                                    {
                                        //刷新
                                        if (item.Value != null)
                                        {
                                            detailedName.ValueText = item.Value.ToString();
                                        }
                                    }
                                    break;
                                default:
                                    {
                                        
                                        // Labels come from the resource key "DeviceDetailed_" plus
                                        // the dictionary key. If no translation exists, the raw
                                        // key is shown; for example, key "Foo" with no resource
                                        // gives the label "Foo : ".
                                        string ss = LanguageResManager.GetResourceValue("DeviceDetailed_" + item.Key);
                                        if (string.IsNullOrEmpty(ss))
                                            ss = item.Key;
                                        DeviceDetailedModel detailedItem = new DeviceDetailedModel();
                                        detailedItem.KeyName = string.Format("{0} : ", ss);
                                        if (item.Value != null)
                                        {
                                            // Values that read as true or false in any letter case
                                            // are shown as the localized Yes/No button texts;
                                            // "True" becomes the Button_Yes text. All other values
                                            // are shown as printed.
                                            string dev = item.Value.ToString().ToLower();
                                            if (dev == "true")
                                                detailedItem.ValueText = LanguageResManager.GetResourceValue("Button_Yes");
                                            else if (dev == "false")
                                                detailedItem.ValueText = LanguageResManager.GetResourceValue("Button_No");
                                            else
                                                detailedItem.ValueText = item.Value.ToString();
                                        }
                                        
                                        // Rows are added through Dispatcher.Invoke so the
                                        // observable collection is only changed on the UI thread.
                                        // Invoke blocks this thread until the row is added, so
                                        // rows appear in dictionary order.
                                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            
                                                this.DetailedDatas.Add(detailedItem);
                                            
                                        }));

                                    }
                                    break;
                            }
                        }
                    }
                }
            }))
            {
                Name = "DeviceDetailThread"
            }.Start();
        }

        /// <summary>
        /// Kept so the background thread can refresh the device name row in place once the device
        /// reports its name.
        /// </summary>
        private DeviceDetailedModel detailedName;
        /// <summary>
        /// 创建基本信息
        /// </summary>
        private void CreateBaseDetailed()
        {
            //返回集合对象的最初状态
            if (DetailedDatas != null && DetailedDatas.Count() > 0)
            {
                // Clears rows from any earlier load, so calling LoadDeviceDetailedInfo again does
                // not duplicate them.
                DetailedDatas.Clear();
            }

            //设备名称
            detailedName = new DeviceDetailedModel();
            detailedName.KeyName = string.Format("{0} : ", LanguageResManager.GetResourceValue("DeviceDetailed_DeviceName"));
            detailedName.ValueText = podObj.DeviceInfo.DeviceName;
            // The device name also becomes the name of DiskSpaceModel.
            _diskSpaceModel.DiskName = podObj.DeviceInfo.DeviceName;
            this.DetailedDatas.Add(detailedName);
            //设备系列号
            DeviceDetailedModel SerialNumber = new DeviceDetailedModel();
            SerialNumber.KeyName = string.Format("{0} : ", LanguageResManager.GetResourceValue("DeviceDetailed_SerialNumber"));
            SerialNumber.ValueText =podObj.DeviceInfo.SerialNumber;
            this.DetailedDatas.Add(SerialNumber);
            //设备描述（设备系列号+容量）
            DeviceDetailedModel description = new DeviceDetailedModel();
            description.KeyName = string.Format("{0} : ", LanguageResManager.GetResourceValue("DeviceDetailed_Description"));
            // Shows the Family enum name with underscores removed, followed by the marketed size.
            // For example, a family named iPhone_X with about 60 GB total reads "iPhoneX (64G)".
            description.ValueText = podObj.DeviceInfo.Family.ToString().Replace("_", "") + " (" + GetDeviceDisk() + "G" + ")";
            this.DetailedDatas.Add(description);

        }
        /// <summary>
        /// 得到设备存储容量
        /// </summary>
        /// <returns></returns>
        private int GetDeviceDisk()
        {
            // Converts bytes to GB with Convert.ToInt32, which rounds to the nearest value with
            // ties to even. The result is then raised to the next of 8, 16, 32, 64, 128 or 256;
            // for example, 29.8 GB rounds to 30 and becomes 32. A result of 0 stays 0, and
            // anything above 256 is returned unchanged.
            int deviceDisk = Convert.ToInt32(podObj.DeviceInfo.TotalDiskCapacity / (1024.0 * 1024 * 1024));
            if (deviceDisk > 0 && deviceDisk <= 8)
            {
                deviceDisk = 8;
            }
            else if (deviceDisk > 8 && deviceDisk <= 16)
            {
                deviceDisk = 16;
            }
            else if (deviceDisk > 16 && deviceDisk <= 32)
            {
                deviceDisk = 32;
            }
            else if (deviceDisk > 32 && deviceDisk <= 64)
            {
                deviceDisk = 64;
            }
            else if (deviceDisk > 64 && deviceDisk <= 128)
            {
                deviceDisk = 128;
            }
            else if (deviceDisk > 128 && deviceDisk <= 256)
            {
                deviceDisk = 256;
            }
            return deviceDisk;
        }
        /// <summary>
        /// Set on the UI thread by GetDiskImage.
        /// </summary>
        private BitmapImage _deviceImage;
        //显示设备图片
        public BitmapImage DeviceImage
        {
            get
            {
                return _deviceImage;
            }
            set
            {
                _deviceImage = value;
                this.OnPropertyChanged("DeviceImage");
            }
        }
        private string _topRightText;
      
        //右侧显示设备存储情况的文字描述
        public string TopRightText
        {
            get
            {
                return _topRightText;
            }
            set
            {
                _topRightText = value;
                this.OnPropertyChanged("TopRightText");
            }
        }

        /// <summary>
        /// Its DiskName is filled with the device name by CreateBaseDetailed.
        /// </summary>
        private DiskSpace _diskSpaceModel = new DiskSpace();
        public DiskSpace DiskSpaceModel
        {
            get
            {
                return _diskSpaceModel;
            }
            set
            {
                _diskSpaceModel = value;
                this.OnPropertyChanged("DiskSpaceModel");
            }
        }
        /// <summary>
        /// Filled by ColorClassify and CreatFreeList, then read by CreateControl through FindItems.
        /// </summary>
        private ObservableCollection<DiskSpace> _diskSpaceList = new ObservableCollection<DiskSpace>();
      
        //设备掉的类型列表
        public ObservableCollection<DiskSpace> DiskSpaceList
        {
            get
            {
                return _diskSpaceList;
            }
            set
            {
                _diskSpaceList = value;
                this.OnPropertyChanged("DiskSpaceList");
            }
        }

        /// <summary>
        /// 得到设备图片
        /// </summary>
        private void GetDiskImage()
        {
            // Runs synchronously on the UI thread, because a BitmapImage is a DispatcherObject
            // bound to the thread that creates it. Every picture URI comes from a language
            // resource.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // Lower-casing makes every Contains check below case-insensitive against the enum
                // name. The first match wins.
                string devicefamily = podObj.DeviceInfo.Family.ToString();
                devicefamily = devicefamily.ToLower();
                if (devicefamily.Contains("ipad"))
                {
                    DeviceImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceDetialsIpadImg")));
                    return;
                }
                    if (devicefamily.Contains("iphone_x"))//iphone_x必须得在iphone前判断
                {
                    DeviceImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceDetialsIPhonexImg")));
                    return;
                }
                    if (devicefamily.Contains("iphone"))
                {
                    DeviceImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceDetialsIPhoneImg")));
                    return;
                }
                    if (devicefamily.Contains("ipod_touch"))
                {
                    DeviceImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceDetialsIpod_touchImg")));
                    return;
                }
                    if (devicefamily.Contains("ipod_classic"))
                {
                    DeviceImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceDetialsIpod_classicImg")));
                    return;
                }
                    if (devicefamily.Contains("ipod_nano"))
                {
                    DeviceImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceDetialsIpod_nanoImg")));
                    return;
                }

                    if (devicefamily.Contains("ipod_shuffle"))
                {
                    DeviceImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceDetialsIpod_shuffleImg")));
                    return;
                }
                    // ipod_mini and ipod_gen reuse the nano picture.
                    if (devicefamily.Contains("ipod_mini"))
                {
                    DeviceImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceDetialsIpod_nanoImg")));
                    return;
                }
                    if (devicefamily.Contains("ipod_gen"))
                {
                    DeviceImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceDetialsIpod_nanoImg")));
                    return;
                }
                // Any family not matched above falls back to the iPhone picture.
                DeviceImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("DeviceDetialsIPhoneImg")));
            }));
        }

        /// <summary>
        /// 加载设备存储量
        /// </summary>
        private void LoadDeviceCapacity()
        {
            // The total here is the snapped GB value. For iOS, used space is the snapped total
            // minus free space; for example, 64 GB snapped with 20 GB free gives 44 GB used. Other
            // devices use the raw reported total instead.
            diskTotalCapacity = GetTotalCapacity();
            diskFreeCapacity = podObj.DeviceInfo.TotalDataAvailable;
            if (podObj.DeviceInfo.IsIosDevice)
            {
                diskUsedCapacity = ((long)diskTotalCapacity * 1024 * 1024 * 1024) - diskFreeCapacity;
            }
            else
            {
                diskUsedCapacity = podObj.DeviceInfo.TotalDiskCapacity - diskFreeCapacity;
            }
            // endString is copied right away, because the next GetEndString call overwrites it.
            double freeDiskSizeDouble = GetEndString(this.diskFreeCapacity,ref endString);
            string freeDIskSizeUnit = endString;
            // The displayed total is the snapped capacity, not the raw byte count. For example, a
            // raw 59.6 GB rounds to 60, snaps to 64, and is shown as "64" with the GB unit.
            double deviceDiskSizeDouble = GetEndString((long)diskTotalCapacity * 1024 * 1024 * 1024,ref endString);
            string deviceDiskSizeUnit = endString;
            // The format resource receives the free-space text as {0} and the total text as {1}.
            TopRightText = string.Format(LanguageResManager.GetResourceValue("deviceInfo_id_1"), freeDiskSizeDouble.ToString() + " " + freeDIskSizeUnit.ToString(), deviceDiskSizeDouble.ToString() + " " + deviceDiskSizeUnit.ToString());
        }

        /// <summary>
        /// 获得设备的总存储空间
        /// </summary>
        /// <returns></returns>
        private int GetTotalCapacity()
        {
             // Rounds like GetDeviceDisk but snaps to 1, 2, 4, 8, 16, 32, 64 or 128. A result of
             // 0, or above 128, passes through unchanged; for example, 200 GB stays 200.
             int diskTotalCapacity = Convert.ToInt32(podObj.DeviceInfo.TotalDiskCapacity / (1024.0 * 1024 * 1024));
            if (diskTotalCapacity > 0 && diskTotalCapacity <= 1)
            {
                diskTotalCapacity = 1;
            }
            else if (diskTotalCapacity > 1 && diskTotalCapacity <= 2)
            {
                diskTotalCapacity = 2;
            }
            else if (diskTotalCapacity > 2 && diskTotalCapacity <= 4)
            {
                diskTotalCapacity = 4;
            }
            else if (diskTotalCapacity > 4 && diskTotalCapacity <= 8)
            {
                diskTotalCapacity = 8;
            }
            else if (diskTotalCapacity > 8 && diskTotalCapacity <= 16)
            {
                diskTotalCapacity = 16;
            }
            else if (diskTotalCapacity > 16 && diskTotalCapacity <= 32)
            {
                diskTotalCapacity = 32;
            }
            else if (diskTotalCapacity > 32 && diskTotalCapacity <= 64)
            {
                diskTotalCapacity = 64;
            }
            else if (diskTotalCapacity > 64 && diskTotalCapacity <= 128)
            {
                diskTotalCapacity = 128;
            }
            return diskTotalCapacity;
        }


        /// <summary>
        /// 进行判断文件所占空间大小
        /// </summary>
        public void FindItems()
        {
            // Finds the device's cached DeviceControl through shared singletons. If the main
            // window or its menu view model is missing, the category scan is skipped and only the
            // other and free buckets are built.
            CacheControlManger cacheControlManger = CacheControlManger.getInstence();
            ProgramCaches programCaches = ProgramCaches.getInstence();
            if (programCaches.MainWindowVM != null && programCaches.MainWindowVM.MenuTabControlVM != null)
            {
                MenuTabControlViewModel tempMenuTabControlViewModel = programCaches.MainWindowVM.MenuTabControlVM;
                UserControl tempManageControl = null;
                for (int i = 0; i < tempMenuTabControlViewModel.DeviceCollection.Count; i++)
                {
                    // The lookup always uses _deviceVMItem's identity. The loop only decides
                    // whether that device is still present in the collection.
                    if (tempMenuTabControlViewModel.DeviceCollection[i].DeviceIdentity == _deviceVMItem.DeviceIdentity)
                    {
                        //先获得设备视图
                        tempManageControl = cacheControlManger.GetContentControl(ControlViewEnum.DeviceView, _deviceVMItem.DeviceIdentity);
                    }
                }
                // Only a DeviceControl with a DeviceViewModel as its DataContext provides menu
                // items to classify.
                if (tempManageControl != null && tempManageControl is  View.ViewControl.DeviceControl)
                {
                    //然后在获得设备ViewModel
                    var deviceVM = (tempManageControl as View.ViewControl.DeviceControl).DataContext as DeviceViewModel;
                    if (deviceVM != null)
                    {
                        //循环菜单栏中的菜单
                        foreach (MenuItemModel _item in deviceVM.AllMenuItemsList)
                        {
                            // Each menu item is either added to a category bucket or ignored,
                            // depending on its category.
                            ColorClassify(_item);
                        }
                    }
                }
            }
            // Must run after classification, because the other bucket is the space left after all
            // classified sizes.
            CreatFreeList();
            foreach (var item in DiskSpaceList)
            {
                CreateControl(item);
            }
            // If the summed width is over 644, every segment is scaled by 644 / total. For
            // example, a total of 700 turns a 70-wide segment into 64.4. Segments raised to the
            // 2.0 minimum are scaled from 2.0.
            if (totalControlWidth > 644 && ColorBar != null && ColorBar.Count > 0)
            {
                for (int i = 0; i < ColorBar.Count; i++)
                {
                    ColorBar[i].Width = ColorBar[i].Width * (644 / totalControlWidth);

                }
            }

        }
        /// <summary>
        /// 颜色分类
        /// </summary>
        private void ColorClassify(MenuItemModel item)
        {
            // A new bucket is prepared for every item, but buckets are matched by their localized
            // name. For grouped categories, an existing bucket's size grows; otherwise a new
            // bucket is added with its color.
            DiskSpace _disk = new DiskSpace();
            switch (item.ItemCategory)
            {
                case MenuItemCategory.VoiceMemos:
                    _disk.DiskName = LanguageResManager.GetResourceValue("MenuItem_id_5");//语音备忘录
                    // VoiceMemos, Podcasts, RingTones, Apps and System only create their bucket on
                    // the first matching item. Later items of the same category change nothing.
                    if (DiskSpaceList.FirstOrDefault(t => t.DiskName == _disk.DiskName) == null)
                    {
                        _disk.DiksBackground =LanguageResManager.GetResourceValue("DeviceDetail_VoiceMemosColor");//背景色
                        _disk.FileSize += item.FileSize;
                        DiskSpaceList.Add(_disk);
                    }
                    break;
                case MenuItemCategory.iBooks:
                case MenuItemCategory.PurchasedBooks:
                    _disk.DiskName = LanguageResManager.GetResourceValue("MenuItem_id_13");//图书
                    // iBooks and PurchasedBooks share one books bucket. After the first item, each
                    // later item adds its size through AddDiskSpaceListItemFileSize.
                    if (DiskSpaceList.FirstOrDefault(t => t.DiskName == _disk.DiskName) != null)
                    {
                        AddDiskSpaceListItemFileSize(_disk, item);
                    }
                    else
                    {
                        _disk.DiksBackground = LanguageResManager.GetResourceValue("DeviceDetail_BooksColor");
                        _disk.FileSize += item.FileSize;
                        DiskSpaceList.Add(_disk);
                    }
                    break;
                case MenuItemCategory.Audio:
                case MenuItemCategory.Music:
                case MenuItemCategory.AudioBooks:
                case MenuItemCategory.TVShows:
                case MenuItemCategory.MusicVideos:
                // Six audio-like categories, including TV shows and music videos, all add into the
                // single audio bucket.
                case MenuItemCategory.AllMedia:
                    _disk.DiskName = LanguageResManager.GetResourceValue("MenuItem_id_28");//音频
                    if (DiskSpaceList.FirstOrDefault(t => t.DiskName == _disk.DiskName) != null)
                    {
                        AddDiskSpaceListItemFileSize(_disk, item);
                    }
                    else
                    {
                        _disk.DiksBackground = LanguageResManager.GetResourceValue("DeviceDetail_AudioColor");
                        _disk.FileSize += item.FileSize;
                        DiskSpaceList.Add(_disk);
                    }
                    break;
                case MenuItemCategory.Videos:
                case MenuItemCategory.Movies:
                case MenuItemCategory.HomeVideo:
                    _disk.DiskName = LanguageResManager.GetResourceValue("MenuItem_id_29");//视频
                    if (DiskSpaceList.FirstOrDefault(t => t.DiskName == _disk.DiskName) != null)
                    {
                        AddDiskSpaceListItemFileSize(_disk, item);
                    }
                    else
                    {
                        _disk.DiksBackground = LanguageResManager.GetResourceValue("DeviceDetail_VideoColor");
                        _disk.FileSize += item.FileSize;
                        DiskSpaceList.Add(_disk);
                    }
                    break;
                case MenuItemCategory.Photos:
                case MenuItemCategory.Thumbnail:
                case MenuItemCategory.SlowMovie:
                case MenuItemCategory.CameraRoll:
                case MenuItemCategory.PhotoStream:
                case MenuItemCategory.PhotoVideo:
                case MenuItemCategory.PhotoShare:
                case MenuItemCategory.PhotoBursts:
                case MenuItemCategory.PhotoTimeLapse:
                case MenuItemCategory.PhotoLibrary:
                    // Every photo-related category adds into a single photos bucket.
                    _disk.DiskName = LanguageResManager.GetResourceValue("MenuItem_id_9");//照片
                    if (DiskSpaceList.FirstOrDefault(t => t.DiskName == _disk.DiskName) != null)
                    {
                        AddDiskSpaceListItemFileSize(_disk, item);
                    }
                    else
                    {
                        _disk.DiksBackground = LanguageResManager.GetResourceValue("DeviceDetail_PhotosColor");
                        _disk.FileSize += item.FileSize;
                        DiskSpaceList.Add(_disk);
                    }
                    break;
                case MenuItemCategory.Podcasts:
                    _disk.DiskName = LanguageResManager.GetResourceValue("MenuItem_id_15");//Podcasts
                    if (DiskSpaceList.FirstOrDefault(t => t.DiskName == _disk.DiskName) == null)
                    {
                        _disk.DiksBackground = LanguageResManager.GetResourceValue("DeviceDetail_PodcastsColor");
                        _disk.FileSize += item.FileSize;
                        DiskSpaceList.Add(_disk);
                    }
                    break;
                case MenuItemCategory.iTunesU:
                case MenuItemCategory.iTunesOpenAutomaticlly:
                case MenuItemCategory.iCloud:
                case MenuItemCategory.ItunesLibrary:
                    // iTunesU, iCloud and the iTunes library entries share one bucket.
                    _disk.DiskName = LanguageResManager.GetResourceValue("MenuItem_id_16");//iTunesU
                    if (DiskSpaceList.FirstOrDefault(t => t.DiskName == _disk.DiskName) != null)
                    {
                        AddDiskSpaceListItemFileSize(_disk, item);
                    }
                    else
                    {
                        _disk.DiksBackground = LanguageResManager.GetResourceValue("DeviceDetail_iTunesUColor");
                        _disk.FileSize += item.FileSize;
                        DiskSpaceList.Add(_disk);
                    }
                    break;
                case MenuItemCategory.RingTones:
                    _disk.DiskName = LanguageResManager.GetResourceValue("MenuItem_id_2");//铃声
                    if (DiskSpaceList.FirstOrDefault(t => t.DiskName == _disk.DiskName) == null)
                    {
                        _disk.DiksBackground = LanguageResManager.GetResourceValue("DeviceDetail_RingtonesColor");
                        _disk.FileSize += item.FileSize;
                        DiskSpaceList.Add(_disk);
                    }
                    break;
                case MenuItemCategory.Apps:
                    _disk.DiskName = LanguageResManager.GetResourceValue("MenuItem_id_14");//应用程序
                    if (DiskSpaceList.FirstOrDefault(t => t.DiskName == _disk.DiskName) == null)
                    {
                        _disk.DiksBackground = LanguageResManager.GetResourceValue("DeviceDetail_AppsColor");
                        // Apps take their size from the device's application usage figure, not
                        // from the menu item.
                        _disk.FileSize = podObj.DeviceInfo.MobileApplicationUsage;
                        DiskSpaceList.Add(_disk);
                    }
                    break;
                case MenuItemCategory.System:
                    _disk.DiskName = LanguageResManager.GetResourceValue("List_Header_id_iOSNub");//iOS系统
                    if (DiskSpaceList.FirstOrDefault(t => t.DiskName == _disk.DiskName) == null)
                    {
                        _disk.DiksBackground = LanguageResManager.GetResourceValue("DeviceDetail_IOSColor");
                        // The system bucket uses the device's reported system capacity, not the
                        // menu item's size.
                        _disk.FileSize = podObj.DeviceInfo.TotalSystemCapacity;
                        DiskSpaceList.Add(_disk);
                    }
                    break;
                case MenuItemCategory.Desktop:
                case MenuItemCategory.FileSystemFolder:
                case MenuItemCategory.JailbreakSystem:
                case MenuItemCategory.UserStorage:
                case MenuItemCategory.AndroidStorage:
                case MenuItemCategory.Tools:
                case MenuItemCategory.Notes:
                case MenuItemCategory.CallHistory:
                case MenuItemCategory.Message:
                case MenuItemCategory.Contacts:
                case MenuItemCategory.Bookmarks:
                case MenuItemCategory.SafariHistory:
                case MenuItemCategory.Safari:
                case MenuItemCategory.Calendar:
                case MenuItemCategory.Backups:
                case MenuItemCategory.CloudMusic:
                case MenuItemCategory.Playlists:
                case MenuItemCategory.VoiceMail:
                case MenuItemCategory.MyAlbums:
                case MenuItemCategory.Panoramas:
                case MenuItemCategory.PDFs:
                case MenuItemCategory.newCollections:
                case MenuItemCategory.junkScan:
                case MenuItemCategory.SystemLogs:
                case MenuItemCategory.ShutDown:
                case MenuItemCategory.Reboot:
                case MenuItemCategory.CrashLogs:
                case MenuItemCategory.Other:
                // Categories listed here and unknown ones are not bucketed. Their space ends up in
                // the other bucket computed by CreatFreeList.
                default:
                    break;
            }
        }
        /// <summary>
        /// 获得每个类型磁盘的大小
        /// </summary>
        /// <param name="disk"></param>
        /// <param name="item"></param>
        private void AddDiskSpaceListItemFileSize(DiskSpace disk, MenuItemModel item)
        {
            // Adds the item's size to every bucket whose name matches. The disk argument only
            // supplies the name to match.
            for (int i = 0; i < DiskSpaceList.Count; i++)
            {
                if (DiskSpaceList[i].DiskName == disk.DiskName)
                {
                    DiskSpaceList[i].FileSize += item.FileSize;
                }
            }
        }

        /// <summary>
        /// 创建剩余文件列表
        /// </summary>
        private void CreatFreeList()
        {
            // Appends two buckets after the classified ones: other, then free space.
            _diskSpace = new DiskSpace(LanguageResManager.GetResourceValue("MenuItem_id_30"));  //其他类型
            _diskSpace.DiksBackground = LanguageResManager.GetResourceValue("DeviceDetail_OtherColor");
            long otherSize = 0;
            foreach (var item in DiskSpaceList)
            {
                otherSize += item.FileSize;
            }
            // Other equals the snapped total in bytes, minus free bytes, minus the sum of all
            // buckets so far. For example, 64 GB total, 20 GB free and 30 GB classified give 14 GB
            // of other.
            _diskSpace.FileSize = ((long)diskTotalCapacity * 1024 * 1024 * 1024) - diskFreeCapacity - otherSize;
            // Raw free space plus classified sizes can exceed the snapped total, so a negative
            // result is floored at 0.
            if (_diskSpace.FileSize < 0)
                _diskSpace.FileSize = 0;
            _diskSpaceList.Add(_diskSpace);
            _diskSpace = new DiskSpace(LanguageResManager.GetResourceValue("MainWindow_id_1"));//可用空间
            _diskSpace.DiksBackground = LanguageResManager.GetResourceValue("DeviceDetail_FreeColor");
            // Free space uses the device's raw figure, the same value as diskFreeCapacity.
            _diskSpace.FileSize = podObj.DeviceInfo.TotalDataAvailable;
            _diskSpaceList.Add(_diskSpace);
        }
       /// <summary>
       /// 颜色条生成方法
       /// </summary>
       /// <param name="item"></param>
        private void CreateControl(DiskSpace item)
        {
            // A zero-size bucket gets no segment and no legend entry, and is not counted.
            if (item.FileSize != 0)
            {
                // The width is added to the total before the 2.0 minimum is applied, so tiny
                // buckets stay visible without changing the scaling decision in FindItems.
                item.ControlWidth = GetControlWidth(item.FileSize);
                totalControlWidth += item.ControlWidth;
                if (item.ControlWidth < 2.0)
                {
                    item.ControlWidth = 2.0;
                }
                    // The value is rounded to two decimals; GetEndString has already rounded it to
                    // two decimals.
                    item.NormalSize = Math.Round(GetEndString(item.FileSize,ref endString), 2, MidpointRounding.AwayFromZero).ToString();
                    item.EndNormalSizeString = endString.ToString();
                CreatControlContent++;
                //颜色条宽度集合
                if (CreatControlContent == 1)
                {
                    // Only the first segment draws its color on a Border with 3-unit rounded left
                    // corners, giving the bar a rounded start.
                    System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
                    Grid titleG = new Grid();
                    titleG.Width = item.ControlWidth;
                    titleG.Height = 16;
                    Border bd = new Border();
                    bd.BorderThickness = new Thickness(0);
                    bd.CornerRadius = new CornerRadius(3, 0, 0, 3);
                    bd.Background = (System.Windows.Media.Brush)converter.ConvertFromString(item.DiksBackground);
                    titleG.Children.Add(bd);
                    ColorBar.Add(titleG);
                }
                else if (CreatControlContent > 1 && item.DiskName != LanguageResManager.GetResourceValue("MainWindow_id_1"))
                {
                    // Later segments are plain colored grids. The free-space bucket, matched by
                    // its localized name, gets no grid, so the bar shows only used space after the
                    // first segment.
                    Grid titleG = new Grid();
                    titleG.Width = item.ControlWidth;
                    titleG.Height = 16;
                    System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
                    titleG.Background = (System.Windows.Media.Brush)converter.ConvertFromString(item.DiksBackground);
                    ColorBar.Add(titleG);
                }

                //颜色解释  附带颜色解释的控件！！
                if (CreatControlContent <= 4)
                {
                    // Four entries 161 wide span 644, the bar's width. Entries after the fourth
                    // get a 10-unit top margin.
                    ColorMessageControl colorMesCon = new ColorMessageControl();
                    colorMesCon.Width = 161;
                    colorMesCon.leftText = item.DiskName + ":";
                    colorMesCon.rightText = item.NormalSize + " " + item.EndNormalSizeString;
                    colorMesCon.color = item.DiksBackground;
                    colorMesCon.LoadControl();
                    ColorBarExplain.Children.Add(colorMesCon);
                }
                else if (CreatControlContent > 4)
                {
                    ColorMessageControl colorMesCon = new ColorMessageControl();
                    colorMesCon.Margin = new Thickness(0, 10, 0, 0);
                    colorMesCon.Width = 161;
                    colorMesCon.leftText = item.DiskName + ":";
                    colorMesCon.rightText = item.NormalSize + " " + item.EndNormalSizeString;
                    colorMesCon.color = item.DiksBackground;
                    colorMesCon.LoadControl();
                    ColorBarExplain.Children.Add(colorMesCon);
                }
            }
        }

        /// <summary>
        /// 获得每个类型磁盘的宽度
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        private double GetControlWidth(long size)
        {
            // The bucket's share of the raw TotalDiskCapacity is scaled to 644 and rounded to a
            // whole number. For example, 16 GB of a 64 GB device gives 161.
            return Math.Round(((double)size) * (1.0 / ((double)podObj.DeviceInfo.TotalDiskCapacity)) * 644, 0, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 单位转换
        /// </summary>
        /// <param name="number"></param>
        /// <param name="_endString"></param>
        /// <returns></returns>
        private double GetEndString(long number,ref  string _endString)
        {
            // Divides by 1024 step by step. Values under 1024 KB stay in KB, under 1024 MB use MB,
            // and larger values use GB. For example, 5,368,709,120 bytes becomes 5,242,880 KB,
            // then 5120 MB, then 5 GB.
            double newNumber=((double)number) / 1024;
            if (newNumber >= 1024)
            {
                newNumber = newNumber / 1024;
                if (newNumber >= 1024)
                {
                    newNumber = newNumber / 1024;
                    if (newNumber < 1024)
                    {
                        _endString = LanguageResManager.GetResourceValue("MSG_Size_GB");
                    }
                }
                else
                {
                    _endString = LanguageResManager.GetResourceValue("MSG_Size_MB");
                }
            }
            else
            {
                _endString = LanguageResManager.GetResourceValue("MSG_Size_KB");
            }
            // The number is rounded to two decimals, with ties rounded away from zero.
            newNumber = Math.Round(newNumber, 2,MidpointRounding.AwayFromZero);
            return newNumber;
        }
    }
}
