/*
 * Holds one lazily created instance. Its options start at the property defaults and are then
 * overwritten from TransferSetting.plist in the app-data folder. Loading and saving both walk the
 * public properties by reflection, so each plist key is a property name and any new public
 * property is saved and read without further code. Read and write failures are logged instead of
 * thrown.
 */
using System;
using System.Collections.Generic;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// The transfer and transcoding options of the settings window (apps, Live Photos, video and
    /// audio conversion, image size, ringtone length, source dates). They are kept in their own
    /// plist (the export settings window rewrites the export settings plist whole) and read back
    /// when the program starts.
    /// </summary>
    public class SettingModel
    {
        private static SettingModel _instance;

        /// <summary>
        /// The first call creates the instance and reads the plist; every later call returns that
        /// same object without reading again.
        /// </summary>
        public static SettingModel GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SettingModel();
                _instance.ReadSettings();
            }
            return _instance;
        }

        private static string SettingPath
        {
            get { return System.IO.Path.Combine(global::ToolsHelper.Tool.Tools.GetAPPDATAPath(), "TransferSetting.plist"); }
        }

        public bool IsExportAppOnlyToItunes { get; set; } = true;
        public bool IsExportAppOnlyToPC { get; set; } = true;
        public bool IsExportAppOnlyToOtherDevice { get; set; } = true;
        public bool IsImportAppDataWhenDetected { get; set; }
        public bool IsUpgradeAppWhenImportTheSame { get; set; } = true;
        public bool IsDowngradeAppWhenImportTheSame { get; set; }
        public bool IsKeepSourceDate { get; set; }
        public string SetImportRingtoneLength { get; set; } = "40s";
        public string SetLivePhotoFormat { get; set; } = "GIF";
        public string SetConvertImpatibleVideoForamt { get; set; } = "ignore";
        public string SetImportImageSize { get; set; } = "original";
        public string SetConvertImpatibleAudioFormat { get; set; } = "ignore";
        public string SetVideoAndAudioQuality { get; set; } = "normal";

        private void ReadSettings()
        {
            Dictionary<string, object> dic = null;
            try
            {
                dic = CommonTools.ReadExportSettingConfig(SettingPath);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read transfer settings failed:" + ex.Message);
            }
            if (dic == null)
            {
                // With no readable plist every option keeps the default set on its property.
                return;
            }
            foreach (var property in typeof(SettingModel).GetProperties())
            {
                object value;
                // A stored value is applied only when its runtime type matches the property
                // exactly. For example, IsKeepSourceDate saved as the string "true" is a String,
                // not a Boolean, so the default false stays.
                if (dic.TryGetValue(property.Name, out value) && value != null && property.PropertyType == value.GetType())
                {
                    property.SetValue(this, value);
                }
            }
        }

        /// <summary>Writes the options into their plist, keeping its other keys.</summary>
        public void SaveSettings()
        {
            try
            {
                string path = SettingPath;
                // Reading first keeps any other keys in the same file; a null result starts from
                // an empty dictionary, and if reading throws nothing is written.
                Dictionary<string, object> dic = CommonTools.ReadExportSettingConfig(path) ?? new Dictionary<string, object>();
                foreach (var property in typeof(SettingModel).GetProperties())
                {
                    // Every public property overwrites its key, whether or not it changed.
                    dic[property.Name] = property.GetValue(this);
                }
                PListReadWrite.writeBinary(dic, path);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Save transfer settings failed:" + ex.Message);
            }
        }
    }
}
