/*
 * Binds one cloud backup row's download state to the UI, on top of the fields shared with
 * BackupDataModel. Each typed constructor passes its source item to the base constructor, which
 * fills the name, size, date and icon and subscribes to language and theme changes. The
 * constructor then keeps the item and derives UniqueId from it. Progress, button visibility,
 * colors, message text and commands are settable state driven by outside code; the only value
 * derived here is ProValueColor, which DownloadProgressPercent switches. DownloadConfigModel is a
 * separate record of one download's sizes, state text and time.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows;
using AndroidTransfer.iCloud;
using iOS9iCloud;

namespace AndroidTransfer.Model.BackupModel
{
    /// <summary>
    /// Row view model for one cloud backup. Only one of the two source items is set, depending on
    /// the constructor, and the getter for the other returns null.
    /// </summary>
    public class iCloudBackupItemViewModel : BackupDataModel
    {
        /// <summary>
        /// Set only by the iCloudBackup constructor and handed back by GetiCloudBackup.
        /// </summary>
        private iCloudBackup _icloudBackupItem;

        /// <summary>
        /// Unlike the other source field, this one is public, so outside code can replace it;
        /// GetiCloudDeviceBackup then returns whatever was assigned last.
        /// </summary>
        public iOS9iCloud.DeviceBackup _icloudDeviceBackupItem;

        /// <summary>
        /// No constructor here assigns it, so it stays null until a caller sets it.
        /// </summary>
        public string cloudID { get; set; }

        /// <summary>
        /// Defaults to true for every new row.
        /// </summary>
        public bool IsDownLoadAll = true;

        /// <summary>
        /// Backing field for ICloudClient; it starts null and changes only through that property.
        /// </summary>
        private iCloudClient _iCloudClient;

        /// <summary>
        /// Worked example of the iCloudBackup key: Uuid "A1" with SnapshotID 3 gives "A13".
        /// </summary>
        private string _uniqueId = "";
        /// <summary>
        /// Progress is held in three independent fields (this int, the double ProgressValue and the
        /// string ProgressPercent); none is computed from another, so callers must set each one
        /// they bind.
        /// </summary>
        private int _downloadProgressPercent;

        private double _progressValue;

        private string _progressPercent = "";

        /// <summary>
        /// Neither constructor sets it, so it stays false even for a row built from a DeviceBackup,
        /// until a caller assigns IsCloud9.
        /// </summary>
        private bool _isCloud9;

        /// <summary>
        /// Every visibility field starts Collapsed, so a new row shows no buttons, progress or
        /// message until a caller sets the matching property.
        /// </summary>
        private Visibility _continueOtherBtnVisibility = Visibility.Collapsed;
        private Visibility _deleteBackupVisibility = Visibility.Collapsed;
        private Visibility _cancelBtnVisibility = Visibility.Collapsed;
        /// <summary>
        /// Starts empty and is not reloaded on a language switch, unlike the base class's
        /// BtnContentText, so the caller must assign localized text.
        /// </summary>
        private string _downloadBtnText = "";
        private Visibility _downloadBtnVisibility = Visibility.Collapsed;
        private Visibility _downLoadingVisibility = Visibility.Collapsed;
        private Visibility _downloadMsgVisibility = Visibility.Collapsed;
        private string _downloadMessage = "";
        private string _backupFolder = "";
        /// <summary>
        /// Hex color strings bound to the progress bar parts.
        /// </summary>
        private string _proBorderBrush = "#cccccc";
        private string _proBorderBackground = "#cccccc";
        /// <summary>
        /// The percent area starts in a different color from the grey border, background and value
        /// parts.
        /// </summary>
        private string _proPercentBackground = "#1ac6b3";
        /// <summary>
        /// Stays grey until DownloadProgressPercent reaches 80, which switches it to "#333333".
        /// </summary>
        private string _proValueColor = "#cccccc";

        /// <summary>
        /// Every command starts null; the code that creates the row must assign the ones its
        /// template binds.
        /// </summary>
        private ICommand _downloadOtheriCloudBackupItemCommand;
        private ICommand _downloadiCloudBackupItemCommand;
        private ICommand _cancelItemCommand;
        private ICommand _deleteBackupCommand;
        private ICommand _cancelDownloadCommand;
        private ICommand _openIcloudBackupItemCmd;

        /// <summary>
        /// No source item: UniqueId stays "" and both GetiCloud getters return null.
        /// </summary>
        public iCloudBackupItemViewModel()
        { }

        /// <summary>
        /// The base constructor runs first and fills the shared display fields from the same item,
        /// so the subclass only stores the item and builds the key.
        /// </summary>
        public iCloudBackupItemViewModel(iCloudBackup backupItem)
            : base(backupItem)
        {
            this._icloudBackupItem = backupItem;
            // Uuid and SnapshotID are joined with no separator.
            _uniqueId = backupItem.Uuid + backupItem.SnapshotID;
        }

        /// <summary>
        /// Here the base constructor sets IsNewCloud to true and leaves UUID empty, so only
        /// SnapshotID is available to form the key.
        /// </summary>
        public iCloudBackupItemViewModel(iOS9iCloud.DeviceBackup deviceBackup) : base(deviceBackup)
        {
            this._icloudDeviceBackupItem = deviceBackup;
            // A DeviceBackup row is keyed by its SnapshotID alone.
            _uniqueId = deviceBackup.SnapshotID;
        }

        /// <summary>
        /// ICloudClient, UniqueId and IsCloud9 raise no change notification.
        /// </summary>
        public iCloudClient ICloudClient
        {
            get { return _iCloudClient; }
            set
            {
                _iCloudClient = value;
            }

        }
        public string UniqueId
        {
            get { return _uniqueId; }
            set
            {
                _uniqueId = value;
            }
        }

        /// <summary>
        /// At 80 or more the value text turns dark. Nothing here resets it, so lowering the value
        /// below 80 afterwards keeps the dark color.
        /// </summary>
        public int DownloadProgressPercent
        {
            get { return _downloadProgressPercent; }
            set
            {
                _downloadProgressPercent = value;

                // The check runs on every assignment, and because ProValueColor always notifies,
                // each update at 80 or above re-raises its change, for example 85 followed by 90.
                if (_downloadProgressPercent >= 80)
                {
                    ProValueColor = "#333333";
                }

                // Raised after any color change, so listeners see ProValueColor change before
                // DownloadProgressPercent.
                OnPropertyChanged("DownloadProgressPercent");
            }
        }

        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                // No range check is made, so the value is stored exactly as given.
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        public string ProgressPercent
        {
            get { return _progressPercent; }
            set
            {
                _progressPercent = value;
                OnPropertyChanged("ProgressPercent");
            }
        }

        public bool IsCloud9
        {
            get { return _isCloud9; }
            set { _isCloud9 = value; }
        }
        #region 按钮

        public Visibility ContinueOtherBtnVisibility
        {
            get { return _continueOtherBtnVisibility; }
            set
            {
                _continueOtherBtnVisibility = value;
                OnPropertyChanged("ContinueOtherBtnVisibility");
            }
        }

        public Visibility DeleteBackupVisibility
        {
            get { return _deleteBackupVisibility; }
            set
            {
                _deleteBackupVisibility = value;
                OnPropertyChanged("DeleteBackupVisibility");
            }
        }


        public Visibility CancelBtnVisibility
        {
            get { return _cancelBtnVisibility; }
            set
            {
                _cancelBtnVisibility = value;
                OnPropertyChanged("CancelBtnVisibility");
            }
        }

        public string DownloadBtnText
        {
            get { return _downloadBtnText; }
            set
            {
                _downloadBtnText = value;
                OnPropertyChanged("DownloadBtnText");
            }
        }

        public Visibility DownLoadBtnVisibility
        {
            get { return _downloadBtnVisibility; }
            set
            {
                _downloadBtnVisibility = value;
                OnPropertyChanged("DownLoadBtnVisibility");
            }
        }

        public Visibility DownLoadingVisibility
        {
            get { return _downLoadingVisibility; }
            set
            {
                _downLoadingVisibility = value;
                OnPropertyChanged("DownLoadingVisibility");
            }
        }

        public Visibility DownLoadMsgVisibility
        {
            get { return _downloadMsgVisibility; }
            set
            {
                _downloadMsgVisibility = value;
                OnPropertyChanged("DownLoadMsgVisibility");
            }
        }

        public string DownloadMessage
        {
            get { return _downloadMessage; }
            set
            {
                _downloadMessage = value;
                OnPropertyChanged("DownloadMessage");
            }
        }

        public string BackupFolder
        {
            get { return _backupFolder; }
            set
            {
                _backupFolder = value;
                OnPropertyChanged("BackupFolder");
            }
        }

        public string ProBorderBrush
        {
            get { return _proBorderBrush; }
            set
            {
                _proBorderBrush = value;
                OnPropertyChanged("ProBorderBrush");
            }
        }

        public string ProBorderBackground
        {
            get { return _proBorderBackground; }
            set
            {
                _proBorderBackground = value;
                OnPropertyChanged("ProBorderBackground");
            }
        }

        public string ProPercentBackground
        {
            get { return _proPercentBackground; }
            set
            {
                _proPercentBackground = value;
                OnPropertyChanged("ProPercentBackground");
            }
        }

        /// <summary>
        /// Raises the notification even when the value is unchanged, so bindings re-read it every
        /// time.
        /// </summary>
        public string ProValueColor
        {
            get { return _proValueColor; }
            set
            {
                // The comparison only skips a redundant store; the notification below still runs
                // either way.
                if (_proValueColor != value)
                {
                    _proValueColor = value;
                }
                OnPropertyChanged("ProValueColor");
            }
        }

        #endregion

        /// <summary>
        /// Unlike the other commands, this one raises no change notification, so it has to be
        /// assigned before a binding first reads it.
        /// </summary>
        public ICommand DownloadOtheriCloudBackupItemCommand
        {
            get { return _downloadOtheriCloudBackupItemCommand; }
            set
            {
                _downloadOtheriCloudBackupItemCommand = value;
            }
        }

        public ICommand DownloadiCloudBackupItemCommand
        {
            get { return _downloadiCloudBackupItemCommand; }
            set
            {
                _downloadiCloudBackupItemCommand = value;
                OnPropertyChanged("DownloadiCloudBackupItemCommand");
            }
        }

        public ICommand CancelItemCommand
        {
            get { return _cancelItemCommand; }
            set
            {
                _cancelItemCommand = value;
                OnPropertyChanged("CancelItemCommand");
            }
        }

        public ICommand DeleteBackupCommand
        {
            get { return _deleteBackupCommand; }
            set
            {
                _deleteBackupCommand = value;
                OnPropertyChanged("DeleteBackupCommand");
            }
        }

        public ICommand CancelDownloadCommand
        {
            get { return _cancelDownloadCommand; }
            set
            {
                _cancelDownloadCommand = value;
                OnPropertyChanged("CancelDownloadCommand");
            }
        }

        public ICommand OpenIcloudBackupItemCmd
        {
            get { return _openIcloudBackupItemCmd; }
            set
            {
                _openIcloudBackupItemCmd = value;
                OnPropertyChanged("OpenIcloudBackupItemCmd");
            }
        }

        /// <summary>
        /// Returns null when the row was built from a DeviceBackup or with no source item.
        /// </summary>
        public iCloudBackup GetiCloudBackup()
        {
            return _icloudBackupItem;
        }
        /// <summary>
        /// Returns null for a row built from an iCloudBackup or with no source item, unless the
        /// public field was assigned afterwards.
        /// </summary>
        public iOS9iCloud.DeviceBackup GetiCloudDeviceBackup()
        {
            return _icloudDeviceBackupItem;
        }
    }

    /// <summary>
    /// Plain record with no change notification. DownloadState is kept as a string here rather than
    /// the enum.
    /// </summary>
    public class DownloadConfigModel
    {
        public string FileName { get; set; }
        /// <summary>
        /// DownloadSize and TotalSize are raw counts; nothing here derives a percentage from them.
        /// </summary>
        public long DownloadSize { get; set; }
        public long TotalSize { get; set; }
        public bool IsCloud9 { get; set; }
        public string DownloadState { get; set; }
        /// <summary>
        /// Stored as given; nothing here sets or converts its DateTimeKind.
        /// </summary>
        public DateTime DownloadTime { get; set; }
        public bool IsFullDown { get; set; }
        public string AppleID { get; set; }
        public bool IsDownloadChapter { get; set; }
    }
}
