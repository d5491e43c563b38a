/*
 * Backs the photo export settings window. It loads the shared PhotoConfigSingle values into
 * bindable properties and into the attached window's radio buttons, and writes the current choices
 * back to a binary plist. photosSettingsWindow must be assigned before ReadPhotosConfig, or the
 * radio buttons are left as they are, and before SavePhotosConfig, which reads the buttons
 * directly. Unknown or unselected formats fall back to heic and souceGif, both when loading and
 * when saving. After a save the shared config is re-read, so later readers get the new values.
 */
using AndroidTransfer.Transfer;
using AndroidTransfer.View.WindowView;
using AndroidTransfer.Utilities;
using System;
using System.Windows;
using System.Windows.Input;
using ToolsHelper;
using System.Collections.Generic;
using ToolsHelper.Plist;
using ToolsHelper.Tool;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    class PhotosSettingViewModel:ViewModelBase
    {
        /// <summary>
        /// The window whose format radio buttons are read and set; the caller assigns it.
        /// </summary>
        public PhotosSettingWindow photosSettingsWindow;

        private ICommand _selectExportPathCommand; 
        /// <summary>
        /// Each read creates a new RelayCommand that opens the folder picker.
        /// </summary>
        public ICommand SelectExportPathCommand
        {
             get
            {
                return new RelayCommand((param) => SelectExportPath());
            }
            set
            {
                _selectExportPathCommand = value;
            }
        }

        /// <summary>
        /// 导出文件路径
        /// </summary>
        private string _exportLocation = "";
        public string ExportLocation
        {
            get
            {
                return _exportLocation;
            }
            set
            {
                _exportLocation = value;
                this.OnPropertyChanged("ExportLocation");
            }
        }


        /// <summary>
        /// 传输前是否提示设置
        /// </summary>
        private bool _isRemindSetting = true;
        public bool IsRemindSetting
        {
            get
            {
                return _isRemindSetting;
            }
            set
            {
                _isRemindSetting = value;
                this.OnPropertyChanged("IsRemindSetting");
            }
        }

        /// <summary>
        /// 是否保存照片配置
        /// </summary>
        private bool _isSavePhotoSetting = true;
        public bool IsSavePhotoSetting
        {
            get
            {
                return _isSavePhotoSetting;
            }
            set
            {
                _isSavePhotoSetting = value;
                this.OnPropertyChanged("IsSavePhotoSetting");
            }
        }

        /// <summary>
        /// Loads nothing; ReadPhotosConfig must be called to fill the properties.
        /// </summary>
        public PhotosSettingViewModel()
        {
           
        }
        public void ReadPhotosConfig()
        {
            // ReadConfigData refreshes the shared instance from its stored config before the
            // values are copied.
            var config = PhotoConfigSingle.CreateInstence();
            config.ReadConfigData();
            this.ExportLocation = config.ExportLocation;
            this.IsRemindSetting = config.IsRemindSetting;
            this.IsSavePhotoSetting = config.IsSavePhotoSetting;
            // The format strings are copied into locals so the dispatcher callback works on fixed
            // values.
            string photoFormat = config.PhotoFormat;
            string videoFormat = config.VideoFormat;
            if (Application.Current != null)
            {
                // Radio buttons are set on the UI thread, and Invoke blocks until that is done.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (photosSettingsWindow != null)
                    {
                        // Only exact lowercase values match; for example, "JPG" falls to the
                        // default and checks heic.
                        switch (photoFormat)
                        {
                            case "heic":
                                photosSettingsWindow.heicBtn.IsChecked = true;
                                break;
                            case "jpg":
                                photosSettingsWindow.jpgBtn.IsChecked = true;
                                break;
                            default:
                                photosSettingsWindow.heicBtn.IsChecked = true;
                                break;
                        }

                        // An unrecognised video format checks the souceGif button.
                        switch (videoFormat)
                        {
                            case "mp4":
                                photosSettingsWindow.mp4Btn.IsChecked = true;
                                break;
                            case "m4v":
                                photosSettingsWindow.m4vBtn.IsChecked = true;
                                break;
                            case "highGif":
                                photosSettingsWindow.highGifBtn.IsChecked = true;
                                break;
                            case "mediumGif":
                                photosSettingsWindow.mediumGifBtn.IsChecked = true;
                                break;
                            case "lowGif":
                                photosSettingsWindow.lowGifBtn.IsChecked = true;
                                break;
                            case "souceGif":
                                photosSettingsWindow.souceGifBtn.IsChecked = true;
                                break;
                            default:
                                photosSettingsWindow.souceGifBtn.IsChecked = true;
                                break;
                        }
                    }
                });
              
            }
        }
        public void SavePhotosConfig()
        {
            string plistPath = "";
            try
            {
                plistPath = ToolsHelper.Tool.CommonTools.GetPhotoSettingConfig();
            }
            catch (Exception ex)
            {
                plistPath = "";
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get Export Setting exception:" + ex.Message);
            }
            // These keys form the plist the shared config reads back in ReadConfigData.
            Dictionary<string, object> setting = new Dictionary<string, object>();
            setting.Add("ExportPath", ExportLocation);
            setting.Add("IsRemind", IsRemindSetting);
            setting.Add("IsSavePhoto", IsSavePhotoSetting);
            // IsChecked is a nullable bool, so comparing with true treats null as unchecked.
            if (photosSettingsWindow.heicBtn.IsChecked == true)
            {
                setting.Add("PhotoFormat", "heic");
            }
            else if (photosSettingsWindow.jpgBtn.IsChecked == true)
            {
                setting.Add("PhotoFormat", "jpg");
            }
            else
            {
                setting.Add("PhotoFormat", "heic");
            }

            // The buttons are checked in a fixed order, so the first checked one decides the
            // stored value; none checked stores souceGif.
            if (photosSettingsWindow.mp4Btn.IsChecked == true)
            {
                setting.Add("VideoFormat", "mp4");
            }
            else if (photosSettingsWindow.m4vBtn.IsChecked == true)
            {
                setting.Add("VideoFormat", "m4v");
            }
            else if (photosSettingsWindow.highGifBtn.IsChecked == true)
            {
                setting.Add("VideoFormat", "highGif");
            }
            else if (photosSettingsWindow.mediumGifBtn.IsChecked == true)
            {
                setting.Add("VideoFormat", "mediumGif");
            }
            else if (photosSettingsWindow.lowGifBtn.IsChecked == true)
            {
                setting.Add("VideoFormat", "lowGif");
            }
            else if (photosSettingsWindow.souceGifBtn.IsChecked == true)
            {
                setting.Add("VideoFormat", "souceGif");
            }
            else
            {
                setting.Add("VideoFormat", "souceGif");
            }

            // The plist is written only when TryDeleteFile returns true; otherwise nothing is
            // saved and the config is not re-read.
            if (Tools.TryDeleteFile(plistPath))
            {
                try
                {
                    PListReadWrite.writeBinary(setting, plistPath);
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Save ringtone config exception:" + ex.Message);
                }
                finally
                {
                    // Runs even when the write throws, so the shared config reflects whatever file
                    // is now on disk.
                    PhotoConfigSingle.CreateInstence().ReadConfigData();
                }
            }
        }
        /// <summary>
        /// The dialog result is not checked; SelectedPath is checked instead, and a fresh dialog
        /// that is cancelled keeps it empty, so nothing changes.
        /// </summary>
        public void SelectExportPath()
        {
            System.Windows.Forms.FolderBrowserDialog path = new System.Windows.Forms.FolderBrowserDialog();
            path.ShowDialog();
            if (!string.IsNullOrEmpty(path.SelectedPath))
            {
                // The folder is accepted only when CheckIsCanCreateFile returns true. Otherwise an
                // alert shows the localized CreateFileError text and ExportLocation keeps its old
                // value.
                bool isCreate = SingleTransfer.GetInstance().CheckIsCanCreateFile(path.SelectedPath);
                if (isCreate)
                {
                    this.ExportLocation = path.SelectedPath;
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("CreateFileError"), ButtonType.Ok, false, "", ImageType.Alert);
                }
            }
        }
    }
}
