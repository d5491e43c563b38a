/*
 * Holds the photo and video export settings in one shared instance and fills them from a settings
 * file on disk. ReadConfigData asks CommonTools for the file's path and its key/value dictionary.
 * When the file can't be found or yields no entries, every property is reset to a fixed default,
 * and the export folder is taken from RecoverySingle. Otherwise each key that is present
 * overwrites its own property, and absent keys leave the property as it was.
 */
using System;
using System.Collections.Generic;

namespace AndroidTransfer.Utilities
{
    using ToolsHelper;
    using ToolsHelper.Tool;
    using ToolsHelper.SysLog;
    using ToolsHelper.Plist;
    using System.IO;
    public class PhotoConfigSingle
    {
        /// <summary>
        /// Created on the first CreateInstence call and then reused, because the field is static
        /// and nothing shown here clears it.
        /// </summary>
        private static PhotoConfigSingle _instence;
        /// <summary>
        /// 获取照片设置配置单例
        /// </summary>
        public static PhotoConfigSingle CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new PhotoConfigSingle();
                _instence.ReadConfigData();
                return _instence;
            }
            // Every call re-reads the file, so any property a caller set since the last call is
            // replaced by what the file holds.
            _instence.ReadConfigData();
            return _instence;
        }

        private string _exportLocation = "";
        /// <summary>
        /// 导出地址
        /// </summary>
        public string ExportLocation
        {
            get { return _exportLocation; }
            set { _exportLocation = value; }
        }

        /// <summary>
        /// Starting value, used until a file sets PhotoFormat; it is restored whenever no settings
        /// can be read.
        /// </summary>
        private string _photoFormat = "heic";
        /// <summary>
        /// 照片导出格式
        /// </summary>
        public string PhotoFormat
        {
            get { return _photoFormat; }
            set { _photoFormat = value; }
        }

        /// <summary>
        /// Default video format string, restored together with the photo default when no settings
        /// are read.
        /// </summary>
        private string _videoFormat = "souceGif";
        /// <summary>
        /// 视频导出格式
        /// </summary>
        public string VideoFormat
        {
            get { return _videoFormat; }
            set { _videoFormat = value; }
        }

        private bool _isRemindSetting = true;
        /// <summary>
        /// 是否提示设置
        /// </summary>
        public bool IsRemindSetting
        {
            get { return _isRemindSetting; }
            set { _isRemindSetting = value; }
        }

        private bool _isSavePhotoSetting = true;
        /// <summary>
        /// 是否保存照片设置
        /// </summary>
        public bool IsSavePhotoSetting
        {
            get { return _isSavePhotoSetting; }
            set { _isSavePhotoSetting = value; }
        }

        /// <summary>
        /// 从配置文件读取配置数据
        /// </summary>
        public void ReadConfigData()
        {
            string path = "";
            // An exception while locating the file is logged and then treated like a missing file,
            // so the defaults below apply.
            try
            {
                path = CommonTools.GetPhotoSettingConfig();
            }
            catch (Exception e)
            {
                path = "";
                LogMessager.WriteInfo("Get Export Setting exception:" + e.Message);
            }
            Dictionary<string, object> settingDict = null;
            if (!String.IsNullOrEmpty(path) && File.Exists(path))
            {
                settingDict = CommonTools.ReadExportSettingConfig(path);
            }

            // A missing file, a read that returns null and an empty dictionary all lead here.
            // RecoverySingle is initialized first when its ExportPath is empty, and only then is
            // its path copied.
            if (settingDict == null || settingDict.Count == 0)
            {
                RecoverySingle recoverySingle = RecoverySingle.CreateInstence();
                if (String.IsNullOrEmpty(recoverySingle.ExportPath))
                {
                    recoverySingle.InitRecoveryConfig();
                }
                ExportLocation = recoverySingle.ExportPath;
                PhotoFormat = "heic";
                VideoFormat = "souceGif";
                IsRemindSetting = true;
                IsSavePhotoSetting = true;
                return;
            }

            #region 是否设置保存位置

            string exportLocation = "";
            if (settingDict.ContainsKey("ExportPath"))
            {
                exportLocation = settingDict["ExportPath"] != null ? settingDict["ExportPath"].ToString() : "";
            }

            // An ExportPath entry that is absent, null or empty falls back to the RecoverySingle
            // path in the same way as the no-file case.
            if (String.IsNullOrEmpty(exportLocation))
            {
                RecoverySingle recoverySingle = RecoverySingle.CreateInstence();
                if (String.IsNullOrEmpty(recoverySingle.ExportPath))
                {
                    recoverySingle.InitRecoveryConfig();
                }
                ExportLocation = recoverySingle.ExportPath;
            }
            else
            {
                ExportLocation = exportLocation;
            }

            #endregion

            #region 照片,视频导出格式

            //照片格式
            if (settingDict.ContainsKey("PhotoFormat"))
            {
                // A null entry sets the format to an empty string rather than to "heic". A missing
                // key keeps the value from the previous read, because the instance is reused.
                PhotoFormat = settingDict["PhotoFormat"] != null ? settingDict["PhotoFormat"].ToString() : "";
            }

            //视频格式
            if (settingDict.ContainsKey("VideoFormat"))
            {
                VideoFormat = settingDict["VideoFormat"] != null ? settingDict["VideoFormat"].ToString() : "";
            }

            #endregion

            #region 是否提示，是否保存照片设置

            if (settingDict.ContainsKey("IsRemind"))
            {
                // Convert.ToBoolean accepts a bool, or the strings "true" and "false" in any
                // letter case. Other text throws FormatException, which is not caught here. A null
                // entry counts as true.
                IsRemindSetting = settingDict["IsRemind"] != null ? Convert.ToBoolean(settingDict["IsRemind"]) : true;
            }
            if (settingDict.ContainsKey("IsSavePhoto"))
            {
                IsSavePhotoSetting = settingDict["IsSavePhoto"] != null ? Convert.ToBoolean(settingDict["IsSavePhoto"]) : true;
            }
            #endregion
        }

    }
}
