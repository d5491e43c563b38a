/*
 * Holds one row of the backup list and exposes its data as bindable properties. A row can be built
 * from an iCloudBackup, from an iOS9iCloud.DeviceBackup, or empty for the caller to fill. The
 * source constructors copy the device name, serial, snapshot, size, version and timestamp, pick a
 * device image key from the device class, and format the backup date. Every constructor registers
 * weak handlers with the RadioNotification singleton: a language change re-resolves the button
 * caption from buttonContentTextKey, and a theme switch re-resolves the device image from
 * deviceIconKey. Assigning State also drives the visibility of the download indicator.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using AndroidTransfer.iCloud;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel;
using SyncLibrary.IPodDevice.FileSystems;
using SqliteDAO.Utility;
using ToolsHelper;
using ToolsHelper.BackupTools;
using ToolsHelper.PublicUtility;

namespace AndroidTransfer.Model.BackupModel
{
    public class BackupDataModel : ViewModelBase
    {
        private int _rowID;
        /// <summary>
        /// Resource key for the device image. The theme-switch handler re-resolves DeviceIcon from
        /// this key, so a DeviceIcon set without updating the key is replaced on the next theme
        /// switch.
        /// </summary>
        public string deviceIconKey;
        private DeviceCategory _restoreCategory = DeviceCategory.OtherDevice;
        /// <summary>
        /// Resolved once, from the same key as buttonContentTextKey's default; after that, language
        /// changes refresh it through that key.
        /// </summary>
        private string _btnContentText = LanguageResManager.GetResourceValue("iCloudBackup_View_Tips6");

        private string _folderPath = "";
        private string _restoreName = "";
        private string _serialNumber = "";
        private string _uuID = "";
        /// <summary>
        /// Placeholder size text resolved once when the row is created. The language handler does
        /// not refresh it, and both source constructors overwrite it.
        /// </summary>
        private string _restoreSize = LanguageResManager.GetResourceValue("Device_Main_id_7");
        private string _backupDate = "";
        private string _iosVersion = "";
        private string _deviceIcon;

        private Visibility _lockVisibility = Visibility.Collapsed;
        private System.Windows.Media.ImageSource _lockImageSource;
        private Visibility _connectVisibility = Visibility.Collapsed;
        private Dictionary<string, List<ManifestDataModel>> _manifestModel;
        /// <summary>
        /// Raw size copied from the source, kept alongside the formatted RestoreSize string.
        /// </summary>
        private long _RESTORESIZE;
        private long _backupSize;
        private bool _isEncrypted;
        private bool _isModel4 = false;
        private long _dateTicks;
        private bool _isiTunes;
        private byte[] _filesData;

        private string _fromAddress = "CyvevioSync";
        private string _iconPath = "";
        private string _snapshotID = "";
        private string _deviceClass = "";
        private string _productType = "";
        private string _deviceType = "";
        private long _lastModified;
        private bool _isNewCloud;
        private string _templateStyleName = "ViewBtnStyle";
        /// <summary>
        /// Key the language handler uses to re-resolve BtnContentText. Changing the caption without
        /// changing this key means it reverts on the next language change, and an empty key stops
        /// the refresh.
        /// </summary>
        public string buttonContentTextKey = "iCloudBackup_View_Tips6";

        /// <summary>
        /// The field starts at None without going through the State setter, so the indicator
        /// visibility keeps its Collapsed initial value until State is assigned.
        /// </summary>
        private DownloadState _state = DownloadState.None;

        private Visibility _iCloudDownloadingIconVisibility = Visibility.Collapsed;

        public BackupDataModel()
        {
            // The singleton holds only a weak reference to this row; each subscription removes
            // itself once the row has been collected.
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.BackupDataModel_UpdateLanguageEvent());
            RadioNotification.getInstence().AddWeakSwitchTheme(this, m => m.BackupDataModel_SwitchThemeEvent());
        }

        /// <summary>
        /// Rows built here have IsNewCloud false.
        /// </summary>
        public BackupDataModel(iCloudBackup icloudBackupItem)
        {
            this.IsNewCloud = false;
            RestoreName = icloudBackupItem.DeviceName;
            SerialNumber = icloudBackupItem.SerialNumber;
            UUID = icloudBackupItem.Uuid;
            SnapshotID = icloudBackupItem.SnapshotID.ToString();
            if (!string.IsNullOrEmpty(icloudBackupItem.DownloadFolderPath))
            {
                this.FolderPath = icloudBackupItem.DownloadFolderPath;
            }
            RestoreSize = CommonTool.GetFileSizeString(icloudBackupItem.BackupSize, 2);
            RESTORESIZE = icloudBackupItem.BackupSize;
            IOSVersion = icloudBackupItem.IOSVersion;
            // The image is chosen from DeviceType, while the DeviceClass property receives
            // ShortProductType. A null or empty DeviceType falls back to the iPhone image.
            string deviceClass = icloudBackupItem.DeviceType;
            DeviceClass = icloudBackupItem.ShortProductType;
            ProductType = icloudBackupItem.ProductType;
            DeviceType = icloudBackupItem.DeviceType;
            this.LastModified = icloudBackupItem.LastModified;
            if (string.IsNullOrEmpty(icloudBackupItem.DeviceType))
            {
                deviceClass = DeviceTypeEnum.iPhone.ToString();

            }
            // Case-sensitive substring checks, tried in order with the first match winning. A
            // value containing "iPhone" gets the iPhone image and one containing "iPad" the iPad
            // image. Anything else, including lowercase "iphone", gets the iPod image.
            if (deviceClass.Contains(DeviceTypeEnum.iPhone.ToString()))
            {
                deviceIconKey = "BackupiPhoneImage";
                DeviceIcon = LanguageResManager.GetResourceValue("BackupiPhoneImage");
            }
            else if (deviceClass.Contains(DeviceTypeEnum.iPad.ToString()))
            {
                deviceIconKey = "BackupiPadImage";
                DeviceIcon = LanguageResManager.GetResourceValue("BackupiPadImage");
            }
            else
            {
                deviceIconKey = "BackupiPodImage";
                DeviceIcon = LanguageResManager.GetResourceValue("BackupiPodImage");
            }
            try
            {
                // On success, DateTicks holds the converted time's ticks and BackupDate its
                // "yyyy-MM-dd HH:mm" text. If the conversion throws, BackupDate becomes "-", a log
                // line is written, and DateTicks stays 0.
                var createDate = CommonTool.GetDateTimeFromTimeStamp1970((double)icloudBackupItem.LastModified);
                DateTicks = createDate.Ticks;
                BackupDate = createDate.ToString("yyyy-MM-dd HH:mm");
            }
            catch
            {
                BackupDate = "-";
                ToolsHelper.SysLog.LogMessager.WriteInfo("Convert Time Error. iCloud Backup Time!");
            }

            if(!string.IsNullOrEmpty(icloudBackupItem.DownloadFolderPath))
            {
                // FolderName is the parent directory of the download path; for example,
                // "D:\Backups\abc" gives "D:\Backups". Only this constructor sets it.
                this.FolderName=System.IO.Path.GetDirectoryName(icloudBackupItem.DownloadFolderPath);
            }
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.BackupDataModel_UpdateLanguageEvent());
            RadioNotification.getInstence().AddWeakSwitchTheme(this, m => m.BackupDataModel_SwitchThemeEvent());
        }

        /// <summary>
        /// Rows built here have IsNewCloud true; this constructor sets neither UUID nor FolderName.
        /// </summary>
        public BackupDataModel(iOS9iCloud.DeviceBackup deviceBackup)
        {
            this.IsNewCloud = true;
            RestoreName = deviceBackup.DeviceName;
            SerialNumber = deviceBackup.SerialNumber;
            SnapshotID = deviceBackup.SnapshotID;
            if (!string.IsNullOrEmpty(deviceBackup.DownloadFolderPath ?? "")) {
                this.FolderPath = deviceBackup.DownloadFolderPath;
            }
            // BackupSize is cast to long for both the formatted text and the raw field. CreateTime
            // is cast to long for LastModified but passed uncast to GetDateTimeFromTimeStamp2001
            // below.
            RestoreSize = CommonTool.GetFileSizeString((long)deviceBackup.BackupSize, 2);
            RESTORESIZE = (long)deviceBackup.BackupSize;
            IOSVersion = deviceBackup.DeviceVersion;
            DeviceClass = deviceBackup.DeviceClass;
            // DeviceClass and ProductType both take the backup's device class. The image choice
            // below reads DeviceClass and falls back to the iPhone image when it is empty.
            ProductType = deviceBackup.DeviceClass;

            this.LastModified = (long)deviceBackup.CreateTime;
            string deviceClass = DeviceClass;
			if (string.IsNullOrEmpty(DeviceClass)) {
                deviceClass = DeviceTypeEnum.iPhone.ToString();

            }
            // Checked in order and case-sensitively, with the first match winning; a value
            // containing none of the listed names gets the iPod image.
            if (deviceClass.Contains(DeviceTypeEnum.iPhone.ToString()))
            {
                deviceIconKey = "BackupiPhoneImage";
                DeviceIcon = LanguageResManager.GetResourceValue("BackupiPhoneImage");
            }
            else if (deviceClass.Contains(DeviceTypeEnum.iPhoneX.ToString()))
            {
                deviceIconKey = "BackupiPhonexImage";
                DeviceIcon = LanguageResManager.GetResourceValue("BackupiPhonexImage");
            }
            else if (deviceClass.Contains(DeviceTypeEnum.iPad.ToString()))
            {
                deviceIconKey = "BackupiPadImage";
                DeviceIcon = LanguageResManager.GetResourceValue("BackupiPadImage");
            }
            else
            {
                deviceIconKey = "BackupiPodImage";
                DeviceIcon = LanguageResManager.GetResourceValue("BackupiPodImage");
            }
            try
            {
                var createDate = CommonTool.GetDateTimeFromTimeStamp2001(deviceBackup.CreateTime);
                DateTicks = createDate.Ticks;
                BackupDate = createDate.ToString("yyyy-MM-dd HH:mm");
            }
            catch
            {
                BackupDate = "-";
                ToolsHelper.SysLog.LogMessager.WriteInfo("Convert Time Error. iCloud Backup Time!");
            }


            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.BackupDataModel_UpdateLanguageEvent());
            RadioNotification.getInstence().AddWeakSwitchTheme(this, m => m.BackupDataModel_SwitchThemeEvent());
        }

        /// <summary>
        /// Runs on each language change. With an empty key, the caption is left as it is.
        /// </summary>
        private void BackupDataModel_UpdateLanguageEvent()
        {
            if (!string.IsNullOrEmpty(buttonContentTextKey))
            {
                BtnContentText = LanguageResManager.GetResourceValue(buttonContentTextKey);
            }
        }

        /// <summary>
        /// Runs on each theme switch. Rows from the parameterless constructor have no key until one
        /// is assigned, so their DeviceIcon is left alone.
        /// </summary>
        private void BackupDataModel_SwitchThemeEvent()
        {
            if (!string.IsNullOrEmpty(deviceIconKey))
            {
                DeviceIcon = LanguageResManager.GetResourceValue(deviceIconKey);
            }
        }

        /// <summary>
        /// RowID, RestoreCategory, RESTORESIZE, BackupSize, FilesData and the identifier and
        /// timestamp properties further down do not call OnPropertyChanged. A bound view will not
        /// refresh if they change after the row is shown.
        /// </summary>
        public int RowID
        {
            get { return _rowID; }
            set
            {
                _rowID = value;
            }
        }

        public DeviceCategory RestoreCategory
        {
            get { return _restoreCategory; }
            set
            {
                _restoreCategory = value;
            }
        }

        private string _folderName="";
        public string FolderName
        {
            get { return _folderName; }
            set
            {
                _folderName = value;
                OnPropertyChanged("FolderName");
            }
        }
        public string DeviceIcon
        {
            get { return _deviceIcon; }
            set
            {
                _deviceIcon = value;
                OnPropertyChanged("DeviceIcon");
            }
        }

        public System.Windows.Media.ImageSource LockImageSource
        {
            get { return _lockImageSource; }
            set
            {
                _lockImageSource = value;
                OnPropertyChanged("LockImageSource");
            }
        }

        public string BtnContentText
        {
            get { return _btnContentText; }
            set
            {
                _btnContentText = value;
                OnPropertyChanged("BtnContentText");
            }
        }

        /// <summary>
        /// Manifest entries grouped under string keys. Replacing the whole dictionary raises one
        /// change notification; changes made inside it raise none.
        /// </summary>
        public Dictionary<string, List<ManifestDataModel>> ManifestModel
        {
            get { return _manifestModel; }
            set
            {
                _manifestModel = value;
                OnPropertyChanged("ManifestModel");
            }
        }

        public string FolderPath
        {
            get { return _folderPath; }
            set
            {
                _folderPath = value;
                OnPropertyChanged("FolderPath");
            }
        }

        public string RestoreName
        {
            get { return _restoreName; }
            set
            {
                _restoreName = value;
                OnPropertyChanged("RestoreName");
            }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                _serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }
        public string UUID
        {
            get { return _uuID; }
            set
            {
                _uuID = value;
                OnPropertyChanged("UUID");
            }
        }

        public string RestoreSize
        {
            get { return _restoreSize; }
            set
            {
                _restoreSize = value;
                OnPropertyChanged("RestoreSize");
            }
        }

        public long RESTORESIZE
        {
            get { return _RESTORESIZE; }
            set
            {
                _RESTORESIZE = value;
            }
        }

        /// <summary>
        /// Separate from RESTORESIZE, and neither source constructor sets it.
        /// </summary>
        public long BackupSize
        {
            get { return _backupSize; }
            set { _backupSize = value; }
        }

        public string BackupDate
        {
            get { return _backupDate; }
            set
            {
                _backupDate = value;
                OnPropertyChanged("BackupDate");
            }
        }

        public string IOSVersion
        {
            get { return _iosVersion; }
            set
            {
                _iosVersion = value;
                OnPropertyChanged("IOSVersion");
            }
        }

        /// <summary>
        /// Parses IOSVersion on every read and throws if the text is not a valid version: "12.4"
        /// parses to major 12, minor 4, while "12" or the empty default throws.
        /// </summary>
        public Version IOSVERSION
        {
            get
            {
                return System.Version.Parse(IOSVersion);
            }
        }

        public bool IsEncrypted
        {
            get { return _isEncrypted; }
            set
            {
                _isEncrypted = value;
                OnPropertyChanged("IsEncrypted");
            }
        }

        public bool IsModel4
        {
            get { return _isModel4; }
            set
            {
                _isModel4 = value;
                OnPropertyChanged("IsModel4");
            }
        }
        public Visibility LockVisibility
        {
            get { return _lockVisibility; }
            set
            {
                _lockVisibility = value;
                OnPropertyChanged("LockVisibility");
            }
        }

        public Visibility ConnectVisibility
        {
            get { return _connectVisibility; }
            set
            {
                _connectVisibility = value;
                OnPropertyChanged("ConnectVisibility");
            }
        }

        public long DateTicks
        {
            get { return _dateTicks; }
            set
            {
                _dateTicks = value;
                OnPropertyChanged("DateTicks");
            }
        }

        public string FromAddress
        {
            get { return _fromAddress; }
            set
            {
                _fromAddress = value;
                OnPropertyChanged("FromAddress");
            }
        }

        public bool IsiTunes
        {
            get { return _isiTunes; }
            set
            {
                _isiTunes = value;
                OnPropertyChanged("IsiTunes");
            }
        }

        public byte[] FilesData
        {
            get { return _filesData; }
            set { _filesData = value; }
        }

        public string IconPath
        {
            get { return _iconPath; }
            set
            {
                _iconPath = value;
                OnPropertyChanged("IconPath");
            }
        }

        public string SnapshotID
        {
            get { return _snapshotID; }
            set { _snapshotID = value; }
        }

        public string DeviceClass
        {
            get { return _deviceClass; }
            set { _deviceClass = value; }
        }

        public string ProductType
        {
            get { return _productType; }
            set { _productType = value; }
        }

        public string DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        /// <summary>
        /// Raw source timestamp: the iCloudBackup value as it is, or CreateTime cast to long.
        /// BackupDate and DateTicks hold the converted form.
        /// </summary>
        public long LastModified
        {
            get { return _lastModified; }
            set { _lastModified = value; }
        }

        /// <summary>
        /// True only for rows built from iOS9iCloud.DeviceBackup. It is false for iCloudBackup rows
        /// and for the parameterless constructor.
        /// </summary>
        public bool IsNewCloud
        {
            get { return _isNewCloud; }
            set
            {
                _isNewCloud = value;
            }
        }

        public string TemplateStyleName
        {
            get { return _templateStyleName; }
            set
            {
                _templateStyleName = value;
                OnPropertyChanged("TemplateStyleName");
            }
        }

        /// <summary>
        /// Stores the state and then sets the indicator visibility. Downloading, Request, Wait,
        /// None and the enum's zero value show it, and every other state collapses it. State itself
        /// raises no change notification; only the visibility does.
        /// </summary>
        public DownloadState State
        {
            get { return _state; }
            set
            {
                _state = value;
                switch (value)
                {
                    case DownloadState.Downloading:
                    case DownloadState.Request:
                    case DownloadState.Wait:
                    case DownloadState.None:
                    case default(DownloadState):
                        {
                            this.ICloudDownloadingIconVisibility = Visibility.Visible;
                        }
                        break;
                    default:
                        {
                            this.ICloudDownloadingIconVisibility = Visibility.Collapsed;
                        }
                        break;
                }
            }
        }

        public Visibility ICloudDownloadingIconVisibility
        {
            get { return _iCloudDownloadingIconVisibility; }
            set
            {
                _iCloudDownloadingIconVisibility = value;
                OnPropertyChanged("ICloudDownloadingIconVisibility");
            }
        }
    }
}
