/*
 * Holds the export-format, folder and flag settings that a settings view binds to, and moves them
 * between the view, a binary plist file and the recovery and transfer singletons. Every property
 * setter stores its value and raises PropertyChanged under the property's name. ReadSetting fills
 * the properties from RecoverySingle, and DefaultValue resets part of them. The two folder
 * commands open a folder picker and accept a folder only when SingleTransfer.CheckIsCanCreateFile
 * approves it. SaveSetting checks the paths again, writes the plist, then pushes the thumbnail
 * flag and export path into the singletons.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolsHelper.Tool;
using System.Windows.Forms;
using AndroidTransfer.Utilities;
using AndroidTransfer.Transfer;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    /// <summary>
    /// Field initializers supply the starting values, and they stay in place until ReadSetting or
    /// DefaultValue overwrites them.
    /// </summary>
    public class SettingViewModel : ViewModelBase
    {
        /// <summary>
        /// Each format field holds a file extension with its leading dot, and SaveSetting stores
        /// that string unchanged under its BackupDisplayNode name.
        /// </summary>
        private string _callHistoryFormat = ".html";
        public string CallHistoryFormat
        {
            get { return _callHistoryFormat; }
            set
            {
                _callHistoryFormat = value;
                this.OnPropertyChanged("CallHistoryFormat");
            }
        }

        private string _contactFormat = ".csv";

        public string ContactFormat
        {
            get { return _contactFormat; }
            set
            {
                _contactFormat = value;
                this.OnPropertyChanged("ContactFormat");
            }
        }

        private string  _messageFormat = ".html";

        public string MessageFormat
        {
            get { return _messageFormat; }
            set
            {
                _messageFormat = value;
                this.OnPropertyChanged("MessageFormat");
            }
        }

        private string _calendarFormat = ".csv";

        public string CalendarFormat
        {
            get { return _calendarFormat; }
            set
            {
                _calendarFormat = value;
                this.OnPropertyChanged("CalendarFormat");
            }
        }

        private string _reminderFormat = ".csv";

        public string ReminderFormat
        {
            get { return _reminderFormat; }
            set
            {
                _reminderFormat = value;
                this.OnPropertyChanged("ReminderFormat");
            }
        }

        private string _noteFromat = ".html";

        public string NoteFormat
        {
            get { return _noteFromat; }
            set
            {
                _noteFromat = value;
                this.OnPropertyChanged("NoteFormat");
            }
        }

        private string _bookmarkFormat = ".html";

        public string BookmarkFormat
        {
            get { return _bookmarkFormat; }
            set
            {
                _bookmarkFormat = value;
                this.OnPropertyChanged("BookmarkFormat");
            }
        }

        private string _safariHistoryFormat = ".html";

        public string SafariHistoryFormat
        {
            get { return _safariHistoryFormat; }
            set
            {
                _safariHistoryFormat = value;
                this.OnPropertyChanged("SafariHistoryFormat");
            }
        }

        /// <summary>
        /// Saved under the key isOpenExportFolder and read back from
        /// RecoverySingle.OpenExportFolder.
        /// </summary>
        private bool _isOpenExportFolder = true;

        public bool IsOpenExportFolder
        {
            get { return _isOpenExportFolder; }
            set
            {
                _isOpenExportFolder = value;
                this.OnPropertyChanged("IsOpenExportFolder");
            }
        }

        /// <summary>
        /// Starts null; SaveSetting treats null like empty, so it skips the writability check and
        /// leaves out the Export Location key.
        /// </summary>
        private string _exportLocation;

        public string ExportLocation
        {
            get { return _exportLocation; } 
            set
            {
                _exportLocation = value;
                this.OnPropertyChanged("ExportLocation");
            }
        }

        /// <summary>
        /// Empty means no backup folder is set; SaveSetting then skips both its check and the
        /// BackupPath key.
        /// </summary>
        private string _backupPath = "";
        public string BackupPath
        {
            get
            {
                return _backupPath;
            }
            set
            {
                _backupPath = value;
                this.OnPropertyChanged("BackupPath");
            }
        }

        /// <summary>
        /// Not written to the plist; SaveSetting copies it straight into
        /// RecoverySingle.IsDownloadThumbPhotos.
        /// </summary>
        private bool _isDownloadThumb = true;
        public bool IsDownloadThumb
        {
            get { return _isDownloadThumb; }
            set
            {
                _isDownloadThumb = value;
                this.OnPropertyChanged("IsDownloadThumb");
            }
        }

        /// <summary>
        /// Saved under the key isKeepOriginalTime and read back from
        /// RecoverySingle.IsKeepOriginalTime.
        /// </summary>
        private bool _isKeepOriginalTime = true;
        public bool IsKeepOriginalTime
        {
            get { return _isKeepOriginalTime; }
            set
            {
                _isKeepOriginalTime = value;
                this.OnPropertyChanged("IsKeepOriginalTime");
            }
        }

        private ICommand _selectExportPathCommand;

        public ICommand SelectExportPathCommand
        {
            get
            {
                // Each read builds a new RelayCommand that ignores its parameter and opens the
                // export folder picker.
                return new RelayCommand(param =>
                    this.SelectExportPath());
            }
            set
            {
                _selectExportPathCommand = value;
            }
        }

        private ICommand _selectBackupPathCommand;

        public ICommand SelectBackupPathCommand
        {
            get
            {
                // Each read builds a new RelayCommand that ignores its parameter and opens the
                // backup folder picker.
                return new RelayCommand(param =>
                    this.SelectBackupPath());
            }
            set
            {
                _selectBackupPathCommand = value;
            }
        }

        /// <summary>
        /// 选择备份路径
        /// </summary>
        private void SelectBackupPath()
        {      
            // The dialog result is not read; a fresh dialog has an empty SelectedPath, so a cancel
            // leaves it empty and the check below ends the method with nothing changed.
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.ShowDialog();
            if (!string.IsNullOrEmpty(folderBrowserDialog.SelectedPath))
            {
                // The folder is kept only if SingleTransfer reports that a file can be created
                // there; otherwise BackupPath keeps its old value and the localized
                // CreateFileError alert is shown.
                bool isCanCreateFolder = SingleTransfer.GetInstance().CheckIsCanCreateFile(folderBrowserDialog.SelectedPath);
                if (isCanCreateFolder)
                {
                    BackupPath = folderBrowserDialog.SelectedPath;
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("CreateFileError"), ButtonType.Ok, false, "", ImageType.Alert);
                }
            }
        }

        /// <summary>
        ///选择备份输出路径
        /// </summary>
        private void SelectExportPath()
        {
            // Same flow as SelectBackupPath, except that an approved folder goes to
            // ExportLocation.
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.ShowDialog();
            if (!string.IsNullOrEmpty(folderBrowserDialog.SelectedPath))
            {
                bool isCanCreateFolder = SingleTransfer.GetInstance().CheckIsCanCreateFile(folderBrowserDialog.SelectedPath);
                if (isCanCreateFolder)
                {
                    ExportLocation = folderBrowserDialog.SelectedPath;
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("CreateFileError"), ButtonType.Ok, false, "", ImageType.Alert);
                }
            }          
        }
 
        public SettingViewModel()
        {


        }

        /// <summary>
        /// Returns false when neither path passes its check or when UpdateExportFolder fails; a
        /// failure while writing the plist is only logged, so true can still be returned after it.
        /// </summary>
        public bool SaveSetting()
        {
            bool isCanCreatePath = false;
            bool isCanCreateBackuppath = false;
            SingleTransfer singleTransfer = SingleTransfer.GetInstance();
            if (!string.IsNullOrEmpty(BackupPath))
            {
                isCanCreateBackuppath = singleTransfer.CheckIsCanCreateFile(BackupPath);
            }
            if (!string.IsNullOrEmpty(ExportLocation))
            {
                 isCanCreatePath = singleTransfer.CheckIsCanCreateFile(ExportLocation);
            }
            // Saving is refused only when both checks fail: with an empty BackupPath and a
            // writable ExportLocation the flags are false and true, so the save goes on.
            if (!isCanCreatePath && !isCanCreateBackuppath)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("CreateFileError"), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }
            string filename = CommonTools.GetExportSettingConfig();

            // Format values are keyed by their BackupDisplayNode names, and the two flags use
            // fixed lowercase keys; the two optional paths are added after this only when they are
            // set.
            var data = new Dictionary<string, object>()
                {
                    {BackupDisplayNode.CallHistory.ToString(), CallHistoryFormat},
                    {BackupDisplayNode.Contacts.ToString(), ContactFormat},
                    {BackupDisplayNode.Message.ToString(), MessageFormat},
                    {BackupDisplayNode.Calendar.ToString(), CalendarFormat},
                    {BackupDisplayNode.Note.ToString(), NoteFormat},
                    {BackupDisplayNode.SafariBookmark.ToString(), BookmarkFormat},
                    {BackupDisplayNode.SafariHistory.ToString(), SafariHistoryFormat},
                    {BackupDisplayNode.Reminder.ToString(),ReminderFormat },
                    {"isOpenExportFolder",IsOpenExportFolder},
                {"isKeepOriginalTime",IsKeepOriginalTime}
                };
            if (!string.IsNullOrEmpty(ExportLocation))
            {
                data.Add("Export Location", ExportLocation);
            }
            if (!string.IsNullOrEmpty(BackupPath))
            {
                data.Add("BackupPath", BackupPath);
            }
            try
            {
                // The old file is deleted first so that the binary write produces a fresh file.
                Tools.TryDeleteFile(filename);
                ToolsHelper.Plist.PListReadWrite.writeBinary(data, filename);
            }
            catch (System.Exception ex)
            {
                // The exception is logged and not rethrown, so the singletons below are still
                // updated.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Save Setting Config Is Error. Exception:" + ex.Message);
            }
            RecoverySingle recoverySingle = RecoverySingle.CreateInstence();
            // The recovery singleton is reinitialised after the file write, and then the thumbnail
            // flag, which is kept out of the file, is set on it directly.
            recoverySingle.InitRecoveryConfig();
         
            recoverySingle.IsDownloadThumbPhotos = this.IsDownloadThumb;
            RecoverySingle singleRecovery = RecoverySingle.CreateInstence();
             // isCanCreatePath is reused for the result of UpdateExportFolder; on false the alert
             // is shown and the method returns before ExportPath is assigned.
             isCanCreatePath = singleTransfer.UpdateExportFolder();
            if (!isCanCreatePath)
            {
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("CreateFileError"), ButtonType.Ok, false, "", ImageType.Alert);
                return false;
            }
            // The export path reaches the recovery singleton only after the export folder update
            // has succeeded.
            singleRecovery.ExportPath =ExportLocation ;
            return true;
        }

        /// <summary>
        /// Reinitialises RecoverySingle and copies every format, path and flag from it into the
        /// bound properties, and each setter raises PropertyChanged so the view refreshes.
        /// </summary>
        public void ReadSetting()
        {
            RecoverySingle single = RecoverySingle.CreateInstence();
            single.InitRecoveryConfig();
            this.CallHistoryFormat =single.GetRecoveryFormatText(BackupDisplayNode.CallHistory);
            this.ContactFormat =single.GetRecoveryFormatText(BackupDisplayNode.Contacts);
            this.MessageFormat =single.GetRecoveryFormatText(BackupDisplayNode.Message);
            this.CalendarFormat =single.GetRecoveryFormatText(BackupDisplayNode.Calendar);
            this.NoteFormat =single.GetRecoveryFormatText(BackupDisplayNode.Note);
            this.BookmarkFormat =single.GetRecoveryFormatText(BackupDisplayNode.SafariBookmark);
            this.SafariHistoryFormat =single.GetRecoveryFormatText(BackupDisplayNode.SafariHistory);
            this.ReminderFormat =single.GetRecoveryFormatText(BackupDisplayNode.Reminder);
 
            this.ExportLocation =single.ExportPath;
            this.IsOpenExportFolder = single.OpenExportFolder;
            this.BackupPath = (single.BackupPath);
            this.IsDownloadThumb = single.IsDownloadThumbPhotos;
            this.IsKeepOriginalTime = single.IsKeepOriginalTime;
        }

        /// <summary>
        /// Resets only the call history, contact, message and calendar formats, IsKeepOriginalTime
        /// and ExportLocation; every other property keeps its current value.
        /// </summary>
        public void DefaultValue()
        {
            CallHistoryFormat = ".html";
            ContactFormat = ".csv";
            MessageFormat = ".html";
            CalendarFormat = ".csv";
   
            IsKeepOriginalTime = true;

            // SpecialFolder.Personal resolves to the user's Documents folder on Windows.
            ExportLocation =System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        }

        }
    }
