/*
 * Loads and saves the ringtone export settings shown in a settings window. The bound string and
 * bool properties raise change notifications. ReadRingtoneConfig copies values from the shared
 * RingtoneConfigSingle instance into those properties and ticks one length radio button on the UI
 * thread. SaveRingtoneConfig builds a dictionary from the properties and the checked radio button,
 * writes it as a binary plist, then has the shared instance read its config data again.
 * RingtoneSettingView must be assigned first for the length choice to be read or saved.
 * SelectExportPath lets the user pick a folder and accepts it only if it passes a create-file
 * check.
 */
using AndroidTransfer.Transfer;
using AndroidTransfer.Utilities;
using AndroidTransfer.View.WindowView;
using ToolsHelper.Plist;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using ToolsHelper;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using AndroidTransfer.Model;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    /// <summary>
    /// ringtone setting viewModel
    /// </summary>
    public class RingtoneSettingViewModel : ViewModelBase
    {
        //ringtone setting window
        public RingtoneSettingWindow RingtoneSettingView;

        #region Public Properties

        /// <summary>
        /// Starts empty until ReadRingtoneConfig or SelectExportPath assigns a folder.
        /// </summary>
        private string _exportLocation = "";
        /// <summary>
        /// input location text
        /// </summary>
        public string ExportLocation
        {
            get { return _exportLocation; }
            set
            {
                _exportLocation = value;
                base.OnPropertyChanged("ExportLocation");
            }
        }

        /// <summary>
        /// Minute and second are kept as text, defaulting to "01" and "00"; this class does no
        /// parsing or range checking on them.
        /// </summary>
        private string _startMinuteText = "01";
        /// <summary>
        /// start minute text
        /// </summary>
        public string StartMinuteText
        {
            get { return _startMinuteText; }
            set
            {
                _startMinuteText = value;
                base.OnPropertyChanged("StartMinuteText");
            }
        }

        private string _startSecondText = "00";
        /// <summary>
        /// start second text
        /// </summary>
        public string StartSecondText
        {
            get { return _startSecondText; }
            set
            {
                _startSecondText = value;
                base.OnPropertyChanged("StartSecondText");
            }
        }

        private bool _isRemindSetting = true;
        /// <summary>
        /// is remind setting
        /// </summary>
        public bool IsRemindSetting
        {
            get { return _isRemindSetting; }
            set
            {
                _isRemindSetting = value;
                base.OnPropertyChanged("IsRemindSetting");
            }
        }


        #endregion

        #region commands

        private ICommand _selectExportPathCommand;
        public ICommand SelectExportPathCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommand whose action ignores its
                // parameter and runs SelectExportPath.
                return new RelayCommand((param) => SelectExportPath());
            }
            set
            {
                _selectExportPathCommand = value;
            }
        }
        #endregion

        #region Private Method

        public RingtoneSettingViewModel()
        {
            
        }

        /// <summary>
        /// Fills the properties from the shared config instance, then maps its ImportLength string
        /// onto the window's radio buttons.
        /// </summary>
        public void ReadRingtoneConfig()
        {
            RingtoneConfigSingle config = RingtoneConfigSingle.CreateInstence();
            // ReadConfigData is called on the shared instance before any of its values are copied
            // out.
            config.ReadConfigData();

            ExportLocation = config.ExportLocation;
            StartMinuteText = config.MinuteText;
            StartSecondText = config.SecondText;
            IsRemindSetting = config.IsRemindSetting;
            string ringtoneLength = config.ImportLength;
            // Radio buttons are UI objects, so they are set through the dispatcher; Invoke runs
            // synchronously, so the method returns only after the button is set.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (RingtoneSettingView != null)
                {
                    // Matches the same three strings SaveRingtoneConfig writes; any other value,
                    // null included, falls to 40 seconds, e.g. "15sec" checks Sec40RadioBtn.
                    switch (ringtoneLength)
                    {
                        case "40sec":
                            RingtoneSettingView.Sec40RadioBtn.IsChecked = true;
                            break;
                        case "25sec":
                            RingtoneSettingView.Sec25RadioBtn.IsChecked = true;
                            break;
                        case "original":
                            RingtoneSettingView.OriginalRadioBtn.IsChecked = true;
                            break;
                        default:
                            RingtoneSettingView.Sec40RadioBtn.IsChecked = true;
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Persists the current settings and reloads the shared config instance so it matches what
        /// was written.
        /// </summary>
        public void SaveRingtoneConfig()
        {
            string filepath = "";
            try
            {
                // If the path lookup throws, the error is logged and saving continues with
                // filepath left as "".
                filepath = CommonTools.GetRingtoneSettingConfig();
            }
            catch (Exception ex)
            {
                filepath = "";
                LogMessager.WriteInfo("Get Export Setting exception:" + ex.Message);
            }
            // Keys written: ExportPath, StartMinute, StartSecond, IsRemind, and RingtoneLength
            // only when a window is attached.
            Dictionary<string, object> rootDict = new Dictionary<string, object>();
            rootDict.Add("ExportPath", ExportLocation);
            rootDict.Add("StartMinute", StartMinuteText);
            rootDict.Add("StartSecond", StartSecondText);
            rootDict.Add("IsRemind", IsRemindSetting);
            if (RingtoneSettingView != null)
            {
                // IsChecked is a nullable bool, so a null state counts as unchecked; buttons are
                // tested in the order 40, 25, original, and if none is checked "40sec" is stored.
                if (RingtoneSettingView.Sec40RadioBtn.IsChecked == true)
                {
                    rootDict.Add("RingtoneLength", "40sec");
                }
                else if (RingtoneSettingView.Sec25RadioBtn.IsChecked == true)
                {
                    rootDict.Add("RingtoneLength", "25sec");
                }
                else if (RingtoneSettingView.OriginalRadioBtn.IsChecked == true)
                {
                    rootDict.Add("RingtoneLength", "original");
                }
                else
                {
                    rootDict.Add("RingtoneLength", "40sec");
                }
            }
            // The plist is written only when TryDeleteFile returns true; otherwise nothing is
            // saved and the shared config is not reloaded.
            if (Tools.TryDeleteFile(filepath))
            {
                try
                {
                    PListReadWrite.writeBinary(rootDict, filepath);
                }
                catch (Exception ex)
                {
                    // A write failure is only logged; the caller is not told the save failed.
                    LogMessager.WriteInfo("Save ringtone config exception:" + ex.Message);
                }
                finally
                {
                    // Runs whether or not the write succeeded, so the shared instance reloads
                    // whatever the config holds afterwards.
                    RingtoneConfigSingle config = RingtoneConfigSingle.CreateInstence();
                    config.ReadConfigData();
                }
            }
        }

        private void SelectExportPath()
        {
            // The dialog's return value is not checked; a new dialog starts with an empty
            // SelectedPath, so cancelling leaves it empty and no change is made.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowDialog();
            if (!string.IsNullOrEmpty(dialog.SelectedPath))
            {
                //check path is can create or not
                if (SingleTransfer.GetInstance().CheckIsCanCreateFile(dialog.SelectedPath))
                {
                    // The folder is stored only when SingleTransfer confirms a file can be created
                    // there; otherwise an alert with the CreateFileError text is shown and
                    // ExportLocation keeps its old value.
                    ExportLocation = dialog.SelectedPath;
                }
                else
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("CreateFileError"), ButtonType.Ok, false, "", ImageType.Alert);
                }
            }
        }
        #endregion
    }
}
