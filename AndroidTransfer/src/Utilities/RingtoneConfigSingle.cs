/*
 * Holds the ringtone export settings in one shared instance: the export folder, the clip's start
 * minute and second, the ringtone length and a reminder flag. Unlike the photo settings,
 * CreateInstence only creates the object and never reads the file, so callers must call
 * ReadConfigData themselves or they see the field defaults. ReadConfigData locates the settings
 * file through CommonTools and logs any failure to find it. When no settings load, it resets
 * everything to defaults and takes the export folder from RecoverySingle. Otherwise each key that
 * is present overwrites its property, and absent keys leave the previous value.
 */
using System;
using System.Collections.Generic;

namespace AndroidTransfer.Utilities
{
    using ToolsHelper;
    using ToolsHelper.SysLog;
    using ToolsHelper.Tool;
    using System.IO;
    /// <summary>
    /// 铃声配置文件
    /// </summary>
    public class RingtoneConfigSingle
    {
        /// <summary>
        /// Created on the first CreateInstence call and reused afterwards, without reading the
        /// settings file.
        /// </summary>
        private static RingtoneConfigSingle _instence;
        /// <summary>
        /// 获取铃声设置配置单例
        /// </summary>
        public static RingtoneConfigSingle CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new RingtoneConfigSingle();
                return _instence;
            }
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
        /// The clip's start minute and second are kept as two-digit text, "01" and "00" by default,
        /// not as numbers.
        /// </summary>
        private string _minuteText = "01";
        /// <summary>
        /// 截取分钟数
        /// </summary>
        public string MinuteText
        {
            get { return _minuteText; }
            set { _minuteText = value; }
        }

        private string _secondText = "00";
        /// <summary>
        /// 截取秒
        /// </summary>
        public string SecondText
        {
            get { return _secondText; }
            set { _secondText = value; }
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

        /// <summary>
        /// Stored as text with a unit suffix, as in the default "40sec"; nothing here parses it.
        /// </summary>
        private string _importLength = "40sec";
        /// <summary>
        /// 铃声长度设置
        /// </summary>
        public string ImportLength
        {
            get { return _importLength; }
            set { _importLength = value; }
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
                path = CommonTools.GetRingtoneSettingConfig();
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

            // A missing file, a null result and an empty dictionary all reset every field to its
            // default. RecoverySingle is initialized first when its ExportPath is empty, and only
            // then is its path copied.
            if (settingDict == null || settingDict.Count == 0)
            {
                RecoverySingle recoverySingle = RecoverySingle.CreateInstence();
                if (String.IsNullOrEmpty(recoverySingle.ExportPath))
                {
                    recoverySingle.InitRecoveryConfig();
                }
                ExportLocation = recoverySingle.ExportPath;
                MinuteText = "01";
                SecondText = "00";
                ImportLength = "40sec";
                IsRemindSetting = true;
                return;
            }

            #region 是否设置保存位置

            string exportLocation = "";
            if (settingDict.ContainsKey("ExportPath"))
            {
                exportLocation = settingDict["ExportPath"] != null ? settingDict["ExportPath"].ToString() : "";
            }

            // An ExportPath entry that is absent, null or empty falls back to the RecoverySingle
            // path, just as in the no-file case.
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

            #region 截取音乐开始时间,铃声长度

            if (settingDict.ContainsKey("StartMinute"))
            {
                // Unlike the photo formats, a null entry here falls back to the default text. A
                // missing key keeps the value from the last read.
                MinuteText = settingDict["StartMinute"] != null ? settingDict["StartMinute"].ToString() : "01";
            }

            if (settingDict.ContainsKey("StartSecond"))
            {
                SecondText = settingDict["StartSecond"] != null ? settingDict["StartSecond"].ToString() : "00";
            }

            if (settingDict.ContainsKey("RingtoneLength"))
            {
                ImportLength = settingDict["RingtoneLength"] != null ? settingDict["RingtoneLength"].ToString() : "40sec";
            }

            if (settingDict.ContainsKey("IsRemind"))
            {
                // Convert.ToBoolean accepts a bool, or "true" and "false" in any letter case.
                // Other text throws FormatException, which is not caught here. A null entry counts
                // as true.
                IsRemindSetting = settingDict["IsRemind"] != null ? Convert.ToBoolean(settingDict["IsRemind"]) : true;
            }
            #endregion
        }
    }
}
