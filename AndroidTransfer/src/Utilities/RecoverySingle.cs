/*
 * Holds recovery export settings in one shared object and keeps them in step with a settings
 * plist. InitRecoveryConfig resets the in-memory values, then rebuilds them from the dictionary
 * that CommonTools reads. Export formats are read through GetExportItemFormat and
 * ConvertStringToMenu, and missing values fall back to defaults. GetRecoveryFormatText and
 * GetRecoveryFormatEnum read ExportFormat, and they first run InitRecoveryConfig when that map is
 * null or empty. WirteExportLocalToConfig goes the other way: it writes a new "Export Location"
 * into the plist file, but it leaves the ExportPath property unchanged.
 */
using System;
using System.Collections.Generic;

namespace AndroidTransfer.Utilities
{
    using ToolsHelper.Plist;
    using ToolsHelper.SysLog;
    using ToolsHelper.Tool;
    using DeviceRecoverDLL;
    using DeviceRecoverDLL.Utility;
    using ToolsHelper;

    
    /// <summary>
    /// Holds recovery export settings shared across the app. CreateInstence does not load anything;
    /// InitRecoveryConfig fills the values from the settings file.
    /// </summary>
    public class RecoverySingle
    {
        /// <summary>
        /// Stays empty until InitRecoveryConfig or the setter fills it. GetRecoveryFormatEnum
        /// copies it into RecoveryCaches on every call.
        /// </summary>
        private string _exportPath = "";
        /// <summary>
        /// 保存路径
        /// </summary>
        public string ExportPath
        {
            get { return _exportPath; }
            set { _exportPath = value; }
        }

        /// <summary>
        /// Starts false and InitRecoveryConfig resets it to false. The same method then sets it to
        /// true unless the settings hold the bool false.
        /// </summary>
        private bool _openExportFolder;
        /// <summary>
        /// 是否打开导出文件夹
        /// </summary>
        public bool OpenExportFolder
        {
            get { return _openExportFolder; }
            set { _openExportFolder = value; }
        }

        /// <summary>
        /// No method in this class reads or sets this value, so it stays true unless a caller
        /// changes it.
        /// </summary>
        private bool _isDownloadThumbPhotos = true;
        /// <summary>
        /// 照片是否下载缩略图
        /// </summary>
        public bool IsDownloadThumbPhotos
        {
            get { return _isDownloadThumbPhotos; }
            set { _isDownloadThumbPhotos = value; }
        }

        /// <summary>
        /// InitRecoveryConfig resets this to true before reading the "isKeepOriginalTime" key.
        /// </summary>
        private bool _isKeepOriginalTime = true;
        /// <summary>
        /// 照片是否保存原始日期
        /// </summary>
        public bool IsKeepOriginalTime
        {
            get { return _isKeepOriginalTime; }
            set { _isKeepOriginalTime = value; }
        }

        /// <summary>
        /// InitRecoveryConfig sets this from the "FirstTime" key. Any case other than a stored bool
        /// false gives true.
        /// </summary>
        private bool _isFirstTime = true;
        /// <summary>
        /// 是否第一次
        /// </summary>
        public bool IsFirstTime
        {
            get { return _isFirstTime; }
            set { _isFirstTime = value; }
        }

        /// <summary>
        /// InitRecoveryConfig does not reset this field, so a value from an earlier call or from
        /// the setter stays when the "BackupPath" key is missing.
        /// </summary>
        private string _backupPath = "";
        /// <summary>
        /// 备份路径
        /// </summary>
        public string BackupPath
        {
            get { return _backupPath; }
            set { _backupPath = value; }
        }

        /// <summary>
        /// Maps each data kind to its chosen output format. InitRecoveryConfig clears and refills
        /// it. The format getters treat an empty map as not loaded and reload the settings.
        /// </summary>
        private Dictionary<BackupDisplayNode, GenerateEnum> _exportFormat = new Dictionary<BackupDisplayNode, GenerateEnum>();
        /// <summary>
        /// 保存格式字典
        /// </summary>
        public Dictionary<BackupDisplayNode, GenerateEnum> ExportFormat
        {
            get { return _exportFormat; }
            set { _exportFormat = value; }
        }

        /// <summary>
        /// Null until the first call to CreateInstence. After that every caller shares this one
        /// object.
        /// </summary>
        private static RecoverySingle _instence;
        /// <summary>
        /// 创建实例
        /// </summary>
        public static RecoverySingle CreateInstence()
        {
            // Only the first call creates the object. Later calls return the same instance, so a
            // value set through one reference is seen through all of them.
            if (_instence == null)
            {
                _instence = new RecoverySingle();
                return _instence;
            }
            return _instence;
        }

        /// <summary>
        /// 写入恢复的本地导导出路径到设置文件中
        /// </summary>
        public void WirteExportLocalToConfig(string exportPath)
        {
            // If reading the path or the plist throws, proj stays null and the method ends without
            // writing anything.
            string path = "";
            object proj = null;
            try
            {
                path = CommonTools.GetExportSettingConfig();
                proj = PListReadWrite.readPlist(path);
            }
            catch
            {
                LogMessager.WriteInfo("Read Setting Config Is Error");
                proj = null;
            }
            // Only a dictionary root is updated. Any other root type, or a failed read, leaves the
            // file untouched with no log beyond the read error.
            if (proj is Dictionary<string, object>)
            {
                Dictionary<string, object> settingDict = proj as Dictionary<string, object>;
                //Export Location
                if (settingDict.ContainsKey("Export Location"))
                {
                    // Only the "Export Location" entry is changed; all other keys are written back
                    // as they were read.
                    settingDict["Export Location"] = exportPath;
                }
                else
                {
                    settingDict.Add("Export Location", exportPath);
                }

                // The old file is deleted before the binary plist is written. If the delete fails
                // nothing is written, and a failed write is only logged.
                if (global::ToolsHelper.Tool.Tools.TryDeleteFile(path))
                {
                    try
                    {
                        // The whole dictionary is written as a binary plist, whatever format the
                        // file had before.
                        PListReadWrite.writeBinary(settingDict, path);
                    }
                    catch(Exception e)
                    {
                        LogMessager.WriteInfo("Write Binary Setting Config Is Error, Exception:" + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 第一次获取配置文件信息
        /// </summary>
        public void InitRecoveryConfig()
        {
            // Resets the values this method owns before reading. IsDownloadThumbPhotos and
            // BackupPath are not reset here.
            this.OpenExportFolder = false;
            this.IsKeepOriginalTime = true;
            this.ExportPath = "";
            // Clearing the map first means only entries from this read remain afterwards.
            if (this.ExportFormat != null && this.ExportFormat.Count > 0)
            {
                this.ExportFormat.Clear();
            }

            string path = "";
            try
            {
                // If this throws, path becomes empty, the dictionary stays empty, and every
                // setting below takes its default.
                path = CommonTools.GetExportSettingConfig();
            }
            catch (Exception e)
            {
                path = "";
                LogMessager.WriteInfo("Get Export Setting exception:" + e.Message);
            }
            Dictionary<string, object> settingDict = new Dictionary<string, object>();
            // When the path cannot be found, an empty dictionary is used and every value below
            // falls back to its default.
            if (!string.IsNullOrEmpty(path))
            {
                // The checks below still test settingDict for null, so a null result here falls
                // back to defaults instead of throwing in this method.
                settingDict = CommonTools.ReadExportSettingConfig(path);
            }

            // Only these eight kinds get an entry in ExportFormat. Other kinds are absent and fall
            // back to .html where they are read.
            GetExportItemFormat(settingDict, BackupDisplayNode.CallHistory);
            GetExportItemFormat(settingDict, BackupDisplayNode.Contacts);
            GetExportItemFormat(settingDict, BackupDisplayNode.Message);
            GetExportItemFormat(settingDict, BackupDisplayNode.Calendar);
            GetExportItemFormat(settingDict, BackupDisplayNode.Note);
            GetExportItemFormat(settingDict, BackupDisplayNode.SafariBookmark);
            GetExportItemFormat(settingDict, BackupDisplayNode.SafariHistory);
            GetExportItemFormat(settingDict, BackupDisplayNode.Reminder);

            #region Export Location

            if (settingDict != null && settingDict.ContainsKey("Export Location"))
            {
                // A key that is present with a null value gives an empty ExportPath. It does not
                // fall back to the Documents folder.
                this.ExportPath = settingDict["Export Location"] != null ? settingDict["Export Location"].ToString() : "";
            }
            else
            {
                // Used when the key is missing: the user's Documents folder.
                this.ExportPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            #endregion

            #region Export Location Checkbox

            if (settingDict != null && settingDict.ContainsKey("isOpenExportFolder"))
            {
                try
                {
                    // A missing key, a null value or a value that is not a bool all give true. So
                    // the false set above never survives this block.
                    this.OpenExportFolder = settingDict["isOpenExportFolder"] != null ? (bool)settingDict["isOpenExportFolder"] : true;
                }
                catch
                {
                    this.OpenExportFolder = true;
                }
            }
            else
            {
                this.OpenExportFolder = true;
            }

            #endregion

            #region IsKeepOriginalTime

            // When this key is missing, the true set at the start of the method is kept.
            if (settingDict != null && settingDict.ContainsKey("isKeepOriginalTime"))
            {
                try
                {
                    // A value that is not a bool leaves the true set at the start of the method.
                    this.IsKeepOriginalTime = settingDict["isKeepOriginalTime"] != null ? (bool)settingDict["isKeepOriginalTime"] : true;
                }
                catch
                {

                }
            }

            #endregion

            if (settingDict != null && settingDict.ContainsKey("FirstTime"))
            {
                try
                {
                    // A stored value that is not a bool makes the cast throw, and the catch gives
                    // true. So only a stored bool false yields false.
                    this.IsFirstTime = settingDict["FirstTime"] != null ? (bool)settingDict["FirstTime"] : true;
                }
                catch
                {
                    this.IsFirstTime = true;
                }
            }
            else
            {
                this.IsFirstTime = true;
            }

            #region Backup Path

            // Without this key, BackupPath keeps whatever it already held. It is only replaced
            // below if that value is empty.
            if (settingDict != null && settingDict.ContainsKey("BackupPath"))
            {
                // A null value becomes an empty string, and the check just below then replaces it
                // with the default backup location.
                this.BackupPath = settingDict["BackupPath"] != null ? settingDict["BackupPath"].ToString() : "";
            }

            // An empty path uses the default backup location as it is and skips the folder check.
            if (string.IsNullOrEmpty(this.BackupPath))
            {
                // The return skips the rest of the method, so this default path is never checked
                // or created here.
                this.BackupPath = global::ToolsHelper.Tool.Tools.GetiTunesBackupPath();
                return;
            }

            // A configured folder that is missing is created. If creation fails, the default
            // backup location is used instead.
            if (!System.IO.Directory.Exists(this.BackupPath))
            {
                bool isSuccess = false;
                try
                {
                    // CreateDirectory also creates any missing parent folders along the path.
                    System.IO.Directory.CreateDirectory(this.BackupPath);
                    isSuccess = true;
                }
                catch
                {
                    isSuccess = false;
                }

                if (!isSuccess)
                {
                    // The fallback path is used without checking that it exists.
                    this.BackupPath = global::ToolsHelper.Tool.Tools.GetiTunesBackupPath();
                }

            }

            #endregion
        }

        /// <summary>
        /// 获取单个数据格式的设置值
        /// </summary>
        private void GetExportItemFormat(Dictionary<string, object> SettingDict, BackupDisplayNode scanDataType)
        {
            // An empty string means no value was found. The default block below keys off this.
            string outputValue = "";
            // A null or empty dictionary skips the lookup entirely, so only the defaults apply.
            if (SettingDict != null && SettingDict.Count > 0)
            {
                // Each setting key is the enum member's name, for example "CallHistory". A value
                // that is not a string is used through its ToString text.
                switch (scanDataType)
                {
                    case BackupDisplayNode.CallHistory:
                        if (SettingDict.ContainsKey(BackupDisplayNode.CallHistory.ToString()))
                        {
                            outputValue = SettingDict[BackupDisplayNode.CallHistory.ToString()] != null ? SettingDict[BackupDisplayNode.CallHistory.ToString()].ToString() : "";
                        }
                        break;
                    case BackupDisplayNode.Contacts:
                        if (SettingDict.ContainsKey(BackupDisplayNode.Contacts.ToString()))
                        {
                            outputValue = SettingDict[BackupDisplayNode.Contacts.ToString()] != null ? SettingDict[BackupDisplayNode.Contacts.ToString()].ToString() : "";
                        }
                        break;
                    case BackupDisplayNode.Message:
                        if (SettingDict.ContainsKey(BackupDisplayNode.Message.ToString()))
                        {
                            outputValue = SettingDict[BackupDisplayNode.Message.ToString()] != null ? SettingDict[BackupDisplayNode.Message.ToString()].ToString() : "";
                        }
                        break;
                    case BackupDisplayNode.Calendar:
                        if (SettingDict.ContainsKey(BackupDisplayNode.Calendar.ToString()))
                        {
                            outputValue = SettingDict[BackupDisplayNode.Calendar.ToString()] != null ? SettingDict[BackupDisplayNode.Calendar.ToString()].ToString() : "";
                        }
                        break;
                    case BackupDisplayNode.Note:
                        if (SettingDict.ContainsKey(BackupDisplayNode.Note.ToString()))
                        {
                            outputValue = SettingDict[BackupDisplayNode.Note.ToString()] != null ? SettingDict[BackupDisplayNode.Note.ToString()].ToString() : "";
                        }
                        break;
                    case BackupDisplayNode.SafariBookmark:
                        if (SettingDict.ContainsKey(BackupDisplayNode.SafariBookmark.ToString()))
                        {
                            outputValue = SettingDict[BackupDisplayNode.SafariBookmark.ToString()] != null ? SettingDict[BackupDisplayNode.SafariBookmark.ToString()].ToString() : "";
                        }
                        break;
                    case BackupDisplayNode.SafariHistory:
                        if (SettingDict.ContainsKey(BackupDisplayNode.SafariHistory.ToString()))
                        {
                            outputValue = SettingDict[BackupDisplayNode.SafariHistory.ToString()] != null ? SettingDict[BackupDisplayNode.SafariHistory.ToString()].ToString() : "";
                        }
                        break;
                    case BackupDisplayNode.Reminder:
                        if (SettingDict.ContainsKey(BackupDisplayNode.Reminder.ToString()))
                        {
                            outputValue = SettingDict[BackupDisplayNode.Reminder.ToString()] != null ? SettingDict[BackupDisplayNode.Reminder.ToString()].ToString() : "";
                        }
                        break;

                }
            }

            #region 设置默认值

            // Used when the key is missing, its value is null, or the dictionary is empty.
            // Contacts, Calendar and Reminder default to .csv; the other five default to .html.
            if (string.IsNullOrEmpty(outputValue))
            {
                // A kind outside these eight leaves outputValue empty, and ConvertStringToMenu
                // then gives GenerateEnum.None.
                switch (scanDataType)
                {
                    case BackupDisplayNode.CallHistory:
                        outputValue = ".html";
                        break;
                    case BackupDisplayNode.Contacts:
                        outputValue = ".csv";
                        break;
                    case BackupDisplayNode.Message:
                        outputValue = ".html";
                        break;
                    case BackupDisplayNode.Calendar:
                        outputValue = ".csv";
                        break;
                    case BackupDisplayNode.Reminder:
                        outputValue = ".csv";
                        break;
                    case BackupDisplayNode.Note:
                        outputValue = ".html";
                        break;
                    case BackupDisplayNode.SafariBookmark:
                        outputValue = ".html";
                        break;
                    case BackupDisplayNode.SafariHistory:
                        outputValue = ".html";
                        break;
                }
            }
            #endregion

            //格式Txt,PDF,HTML,CSV
            if (ExportFormat.ContainsKey(scanDataType))
            {
                // Replacing an existing entry instead of always adding keeps a repeat call from
                // throwing on a duplicate key.
                ExportFormat[scanDataType] = ConvertStringToMenu(outputValue);
            }
            else
            {
                ExportFormat.Add(scanDataType, ConvertStringToMenu(outputValue));
            }

        }

        /// <summary>
        /// 将字符串转换成枚举
        /// </summary>
        private GenerateEnum ConvertStringToMenu(string convertText)
        {
            // Only null or empty text gives None. Any unknown text goes to the default case and
            // gives Html; for example ".docx" maps to Html.
            if (string.IsNullOrEmpty(convertText))
            {
                return GenerateEnum.None;
            }
            GenerateEnum outMenu = GenerateEnum.None;
            // Lower-casing makes the match case-insensitive: ".PDF" matches ".pdf", and "Outlook"
            // matches "outlook", which has no leading dot.
            convertText = convertText.ToLower();
            switch (convertText)
            {
                case ".txt":
                    outMenu = GenerateEnum.Txt;
                    break;
                case ".vcf":
                    outMenu = GenerateEnum.Vcf;
                    break;
                case ".html":
                    outMenu = GenerateEnum.Html;
                    break;
                case ".csv":
                    outMenu = GenerateEnum.Csv;
                    break;
                case ".pdf":
                    outMenu = GenerateEnum.PDF;
                    break;
                case ".other":
                    outMenu = GenerateEnum.Other;
                    break;
                case "outlook":
                    outMenu = GenerateEnum.Outlook;
                    break;
                default:
                    outMenu = GenerateEnum.Html;
                    break;
            }
            return outMenu;
        }

        /// <summary>
        /// 获取文件格式
        /// </summary>
        public string GetRecoveryFormatText(BackupDisplayNode scanDataType)
        {
            // A reload runs all of InitRecoveryConfig, so it also resets ExportPath,
            // OpenExportFolder and the other settings from the file.
            if (this.ExportFormat == null || this.ExportFormat.Count == 0)
            {
                this.InitRecoveryConfig();
            }
            GenerateEnum generate = GenerateEnum.None;
            // A kind with no entry keeps None and falls to the default case, which gives ".html".
            if (this.ExportFormat.ContainsKey(scanDataType))
            {
                generate = this.ExportFormat[scanDataType];
            }
            string outString = "";
            switch (generate)
            {
                case GenerateEnum.Txt:
                    outString = ".txt";
                    break;
                case GenerateEnum.Vcf:
                    outString = ".vcf";
                    break;
                case GenerateEnum.Html:
                    outString = ".html";
                    break;
                case GenerateEnum.Csv:
                    outString = ".csv";
                    break;
                case GenerateEnum.PDF:
                    outString = ".pdf";
                    break;
                case GenerateEnum.Other:
                    outString = ".other";
                    break;
                case GenerateEnum.Outlook:
                    // The text has no dot, unlike the other formats. ConvertStringToMenu
                    // lower-cases it, so it still maps back to Outlook.
                    outString = "Outlook";
                    break;
                default:
                    outString = ".html";
                    break;
            }
            return outString;
        }

        /// <summary>
        /// 获取恢复的格式枚举
        /// </summary>
        public DeviceRecoverDLL.RecoveryDevice.RecoveryFormat GetRecoveryFormatEnum(BackupDisplayNode scanDataType)
        {
            // HTML is the starting value and is kept for Other, Outlook, None and any other value
            // not listed in the switch.
            DeviceRecoverDLL.RecoveryDevice.RecoveryFormat outType = DeviceRecoverDLL.RecoveryDevice.RecoveryFormat.HTML;
            if (this.ExportFormat == null || this.ExportFormat.Count == 0)
            {
                this.InitRecoveryConfig();
            }
            GenerateEnum generate = GenerateEnum.None;
            if (this.ExportFormat.ContainsKey(scanDataType))
            {
                generate = this.ExportFormat[scanDataType];
            }
            switch (generate)
            {
                case GenerateEnum.Html:
                    outType = DeviceRecoverDLL.RecoveryDevice.RecoveryFormat.HTML;
                    break;
                case GenerateEnum.Txt:
                    outType = DeviceRecoverDLL.RecoveryDevice.RecoveryFormat.TEXT;
                    break;
                case GenerateEnum.PDF:
                    outType = DeviceRecoverDLL.RecoveryDevice.RecoveryFormat.PDF;
                    break;
                case GenerateEnum.Csv:
                    outType = DeviceRecoverDLL.RecoveryDevice.RecoveryFormat.CSV;
                    break;
                case GenerateEnum.Vcf:
                    outType = DeviceRecoverDLL.RecoveryDevice.RecoveryFormat.VCF;
                    break;
            }
            // Every call also copies the current export path into RecoveryCaches.
            RecoveryCaches.CreateInstence().ViewSetExportPath = this.ExportPath;
            return outType;
        }
        
    }
}
