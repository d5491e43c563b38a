/*
 * Keeps one shared set of recovery export and backup preferences, and converts each data type's
 * export format between saved setting strings, GenerateEnum values, file extensions and
 * RecoveryFormat values. InitRecoveryConfig loads that state. It reads the saved settings text
 * through CommonTool, parses it into a string-keyed dictionary, and fills ExportFormat plus the
 * path and flag properties, using defaults for missing keys. During that load, GetExportItemFormat
 * and ConvertStringToMenu resolve one data type at a time. GetRecoveryFormatText and
 * GetRecoveryFormatEnum read ExportFormat later and call InitRecoveryConfig first when it is
 * empty, so callers need not load settings themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IBackupLibrary;
using System.Windows;
using System.Timers;
using System.Windows.Controls;
using ToolsBag.SysLog;
using ToolsBag.PublicCls;
using DeviceConnector;
using DeviceConnector.ConstValues;
using DeviceConnector.Connectors;
using MobileTrans.iOSData.Models;
using RecoveryBLL.RecoveryData;

namespace ElsaRo.Utilities
{
    /// <summary>
    /// Callers normally reach the shared object through CreateInstence. No constructor is declared,
    /// so the default public one still lets other code build separate instances that share none of
    /// this state.
    /// </summary>
    public class RecoverySingle
    {
        /// <summary>
        /// 导出设置的路径
        /// </summary>
        private string _exportPath = "";
        /// <summary>
        /// InitRecoveryConfig fills this from the "Export Location" setting, or from the user's
        /// Personal folder when that key is absent. A key with a null value gives an empty string.
        /// GetRecoveryFormatEnum copies this value into RecoveryCaches.
        /// </summary>
        public string ExportPath
        {
            get { return _exportPath; }
            set { _exportPath = value; }
        }
        private bool _openExportFolder;
		/// <summary>
        /// 导出成功后是否打开目标文件夹
		/// </summary>
        public bool OpenExportFolder
        {
            get { return _openExportFolder; }
            set { _openExportFolder = value; }
        }
        private bool _keepSourceDate;
		/// <summary>
		/// 是否保留设备原始日期
		/// </summary>
        public bool KeepSourceDate
        {
            get { return _keepSourceDate; }
            set { _keepSourceDate = value; }
        }
        /// <summary>
        /// Starts true. InitRecoveryConfig keeps it true unless the "FirstTime" setting holds
        /// false.
        /// </summary>
        private bool _isFirstTime = true;
		/// <summary>
		/// 设备是否第一次连接
		/// </summary>
        public bool IsFirstTime
        {
            get { return _isFirstTime; }
            set { _isFirstTime = value; }
        }
        /// <summary>
        /// Unlike the other settings, this is not reset at the start of InitRecoveryConfig. When
        /// the "BackupPath" key is missing, the value from the previous load survives and goes
        /// through the existence check again.
        /// </summary>
        private string _backupPath = "";
		/// <summary>
		/// iTunes备份文件默认存储路径
		/// </summary>
        public string BackupPath
        {
            get { return _backupPath; }
            set { _backupPath = value; }
        }

        /// <summary>
        /// 导出格式记录
        /// </summary>
        private Dictionary<ScanDataType, GenerateEnum> _exportFormat = new Dictionary<ScanDataType, GenerateEnum>();
        /// <summary>
        /// Maps each data type to its export format. InitRecoveryConfig adds exactly ten entries,
        /// CallHistory through Line. Both getters below treat an empty dictionary as not yet
        /// loaded.
        /// </summary>
        public Dictionary<ScanDataType, GenerateEnum> ExportFormat
        {
            get { return _exportFormat; }
            set { _exportFormat = value; }
        }
        /// <summary>
        /// 设备信息是否擦除
        /// </summary>
        private bool _isErase = true;
        public bool IsErase
        {
            get { return _isErase; }
            set { _isErase = value; }
        }

        static RecoverySingle _instence;
        /// <summary>
        /// The first call creates the shared instance; every later call returns that same object.
        /// </summary>
        public static RecoverySingle CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new RecoverySingle();
                return _instence;
            }
            else
                return _instence;
                
        }

        /// <summary>
        /// 初始化PrimoData备份和恢复需要的配置
        /// </summary>
        public void InitRecoveryConfig()
        {
            // These values are reset so that a reload starts from defaults. BackupPath is not
            // reset here.
            OpenExportFolder = false;
            ExportPath = "";
            if (ExportFormat != null && ExportFormat.Count > 0)
            {
                // The clear is required because GetExportItemFormat uses Add, which throws on a
                // key that is already present when settings are loaded a second time.
                ExportFormat.Clear();
            }

            string configStr = "";
            // A failure to read the settings is only logged. It is then treated as having no
            // settings, so every value below takes its default.
            try
            {
                configStr = CommonTool.GetExportSettingConfig();
            }
            catch (Exception ex)
            {
                configStr = "";
                LogMessager.WriteInfo("Get Export Setting exception:" + ex.Message);
            }
            Dictionary<string, object> settingDict = new Dictionary<string, object>();
            // Parsing is skipped for an empty string, which leaves an empty dictionary;
            // GetExportItemFormat then picks the per-type default for every type.
            if (!string.IsNullOrEmpty(configStr))
            {
                settingDict = CommonTool.ReadExportSettingConfig(configStr);
            }
            // Each call adds exactly one key. VoiceMail and any other type not listed here gets no
            // entry, so later lookups for it resolve to None.
            GetExportItemFormat(settingDict, ScanDataType.CallHistory);
            GetExportItemFormat(settingDict, ScanDataType.Contact);
            GetExportItemFormat(settingDict, ScanDataType.Message);
            GetExportItemFormat(settingDict, ScanDataType.Calendar);
            GetExportItemFormat(settingDict, ScanDataType.Reminder);
            GetExportItemFormat(settingDict, ScanDataType.Note);
            GetExportItemFormat(settingDict, ScanDataType.SafariBookmark);
            GetExportItemFormat(settingDict, ScanDataType.SafariHistory);
            GetExportItemFormat(settingDict, ScanDataType.WhatsApp);
            GetExportItemFormat(settingDict, ScanDataType.Line);

            //导出路径的获取和设置
            if (settingDict != null && settingDict.ContainsKey("Export Location"))
            {
                // A present key with a null value gives an empty ExportPath, not the Personal
                // folder fallback.
                ExportPath = settingDict["Export Location"] != null ? settingDict["Export Location"].ToString() : "";
            }
            else
            {
                ExportPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            //是否打开导出目录的获取和设置
            if (settingDict != null && settingDict.ContainsKey("isOpenExportFolder"))
            {
                // The cast requires the stored value to be a boxed bool. A null value and a
                // missing key both mean true.
                OpenExportFolder = settingDict["isOpenExportFolder"] != null ? (bool)settingDict["isOpenExportFolder"] : true;
            }
            else
            {
                OpenExportFolder = true;
            }
            //是否保留设备原始日期
            if (settingDict != null && settingDict.ContainsKey("IsKeepSourceDate"))
            {
                // KeepSourceDate defaults to false both when the key is missing and when its value
                // is null.
                KeepSourceDate = settingDict["IsKeepSourceDate"] != null ? (bool)settingDict["IsKeepSourceDate"] : false;
            }
            else
            {
                KeepSourceDate = false;
            }
            //是否第一次备份/恢复
            if (settingDict != null && settingDict.ContainsKey("FirstTime"))
            {
                IsFirstTime = settingDict["FirstTime"] != null ? (bool)settingDict["FirstTime"] : true;
            }
            else
            {
                IsFirstTime = true;
            }
            //iTunesBackUp目录
            if (settingDict != null && settingDict.ContainsKey("BackupPath"))
            {
                // A null value empties BackupPath, which then triggers the default iTunes location
                // below.
                BackupPath = settingDict["BackupPath"] != null ? settingDict["BackupPath"].ToString() : "";
                                    
            }
            // There are three outcomes. An empty path takes the HelperClass default. A missing
            // folder is created, and if creation throws, the same default is used. An existing
            // folder is kept unchanged.
            if (string.IsNullOrEmpty(BackupPath))
            {
                BackupPath = HelperClass.GetiTunesBackupPath();
            }
            else
            {
                if (!Directory.Exists(BackupPath))
                {
                    bool isCreated = false;
                    try
                    {
                        Directory.CreateDirectory(BackupPath);
                        isCreated = true;
                    }
                    catch
                    {
                        isCreated = false;
                    }
                    if (!isCreated)
                    {
                        BackupPath = HelperClass.GetiTunesBackupPath();
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the setting whose key is the enum's name, such as "Contact", and stores the
        /// matching GenerateEnum in ExportFormat. For example, ".VCF" becomes Vcf after
        /// lowercasing. For a missing key or a null or empty value, the per-type default applies:
        /// Contact gets ".csv", which becomes Csv, and Message gets ".html", which becomes Html.
        /// </summary>
        private void GetExportItemFormat(Dictionary<string, object> SettingDict, ScanDataType scanDataType)
        {
            string exportTextType = "";
            if (SettingDict != null && SettingDict.Count > 0)
            {
                // Every case reads the same key pattern, scanDataType.ToString(). A type outside
                // these ten leaves exportTextType empty.
                switch (scanDataType)
                { 
                    case ScanDataType.CallHistory:
                        if (SettingDict.ContainsKey(ScanDataType.CallHistory.ToString()))
                        {
                            exportTextType = SettingDict[ScanDataType.CallHistory.ToString()]!=null?SettingDict[ScanDataType.CallHistory.ToString()].ToString():"";
                        }
                        break;
                    case ScanDataType.Contact:
                        if (SettingDict.ContainsKey(ScanDataType.Contact.ToString()))
                        {
                            exportTextType = SettingDict[ScanDataType.Contact.ToString()] != null ? SettingDict[ScanDataType.Contact.ToString()].ToString() : "";
                        }
                        break;
                    case ScanDataType.Message:
                        if (SettingDict.ContainsKey(ScanDataType.Message.ToString()))
                        {
                            exportTextType = SettingDict[ScanDataType.Message.ToString()] != null ? SettingDict[ScanDataType.Message.ToString()].ToString() : "";
                        }
                        break;
                    case ScanDataType.Calendar:
                        if (SettingDict.ContainsKey(ScanDataType.Calendar.ToString()))
                        {
                            exportTextType = SettingDict[ScanDataType.Calendar.ToString()] != null ? SettingDict[ScanDataType.Calendar.ToString()].ToString() : "";
                        }
                        break;
                    case ScanDataType.Reminder:
                        if (SettingDict.ContainsKey(ScanDataType.Reminder.ToString()))
                        {
                            exportTextType = SettingDict[ScanDataType.Reminder.ToString()] != null ? SettingDict[ScanDataType.Reminder.ToString()].ToString() : "";
                        }
                        break;
                    case ScanDataType.Note:
                        if (SettingDict.ContainsKey(ScanDataType.Note.ToString()))
                        {
                            exportTextType = SettingDict[ScanDataType.Note.ToString()] != null ? SettingDict[ScanDataType.Note.ToString()].ToString() : "";
                        }
                        break;
                    case ScanDataType.SafariBookmark:
                        if (SettingDict.ContainsKey(ScanDataType.SafariBookmark.ToString()))
                        {
                            exportTextType = SettingDict[ScanDataType.SafariBookmark.ToString()] != null ? SettingDict[ScanDataType.SafariBookmark.ToString()].ToString() : "";
                        }
                        break;
                    case ScanDataType.SafariHistory:
                        if (SettingDict.ContainsKey(ScanDataType.SafariHistory.ToString()))
                        {
                            exportTextType = SettingDict[ScanDataType.SafariHistory.ToString()] != null ? SettingDict[ScanDataType.SafariHistory.ToString()].ToString() : "";
                        }
                        break;
                    case ScanDataType.WhatsApp:
                        if (SettingDict.ContainsKey(ScanDataType.WhatsApp.ToString()))
                        {
                            exportTextType = SettingDict[ScanDataType.WhatsApp.ToString()] != null ? SettingDict[ScanDataType.WhatsApp.ToString()].ToString() : "";
                        }
                        break;
                    case ScanDataType.Line:
                        if (SettingDict.ContainsKey(ScanDataType.Line.ToString()))
                        {
                            exportTextType = SettingDict[ScanDataType.Line.ToString()] != null ? SettingDict[ScanDataType.Line.ToString()].ToString() : "";
                        }
                        break;
                    default:
                        break;
                }
            }
            //如果没有每种文件类型所对应的导出格式设置存储文件或者没有该文件类型的导出格式设置则，取每种文件类型所对应的默认导出格式
            if (string.IsNullOrEmpty(exportTextType))
            {
                switch (scanDataType)
                {
                    case ScanDataType.VoiceMail:
                        break;
                    case ScanDataType.CallHistory:
                        exportTextType = ".html";
                        break;
                    case ScanDataType.Contact:
                        exportTextType = ".csv";
                        break;
                    case ScanDataType.Message:
                        exportTextType = ".html";
                        break;
                    case ScanDataType.Calendar:
                        exportTextType = ".csv";
                        break;
                    case ScanDataType.Reminder:
                        exportTextType = ".csv";
                        break;
                    case ScanDataType.Note:
                        exportTextType = ".html";
                        break;
                    case ScanDataType.SafariBookmark:
                        exportTextType = ".html";
                        break;
                    case ScanDataType.SafariHistory:
                        exportTextType = ".html";
                        break;
                    case ScanDataType.WhatsApp:
                        exportTextType = ".html";
                        break;
                    case ScanDataType.Line:
                        exportTextType = ".html";
                        break;
                    default:
                        break;
                }
            }
            // Add throws if the type is already a key, so ExportFormat must be cleared before
            // another load; InitRecoveryConfig does this at its start.
            ExportFormat.Add(scanDataType,ConvertStringToMenu(exportTextType));
        }
        /// <summary>
        /// Matches case-insensitively against five exact strings, each with a leading dot. For
        /// example, ".TEXT" gives Txt, while ".txt", "csv" without the dot, or any other text gives
        /// None.
        /// </summary>
        private GenerateEnum ConvertStringToMenu(string convertText)
        {
            if (string.IsNullOrEmpty(convertText))
            {
                return GenerateEnum.None;
            }
            GenerateEnum generateEnum = GenerateEnum.None;
            convertText = convertText.ToLower();
            switch (convertText)
            { 
                case ".text":
                    generateEnum = GenerateEnum.Txt;
                    break;
                case ".vcf":
                    generateEnum = GenerateEnum.Vcf;
                    break;
                case ".html":
                    generateEnum = GenerateEnum.Html;
                    break;
                case ".csv":
                    generateEnum = GenerateEnum.Csv;
                    break;
                case ".other":
                    generateEnum = GenerateEnum.Other;
                    break;
                default:
                    break;
            }
            return generateEnum;
        }

        /// <summary>
        /// 获取文件类型所对应的导出格式的扩展名
        /// </summary>
        /// <param name="scanDataType"></param>
        /// <returns></returns>
        public string GetRecoveryFormatText(ScanDataType scanDataType)
        {

            // Settings load lazily here, so a caller can ask for an extension before anything has
            // called InitRecoveryConfig.
            if (ExportFormat == null || ExportFormat.Count == 0)
            {
                InitRecoveryConfig();                
            }
            GenerateEnum generateEnum = GenerateEnum.None;
            // A type with no entry stays None and falls through the switch to an empty string.
            if (ExportFormat.ContainsKey(scanDataType))
            {
                generateEnum = ExportFormat[scanDataType];
            }
            string exportTextType = "";
            // This switch reverses ConvertStringToMenu, so a stored ".CSV" comes back as ".csv" in
            // lower case, and None returns "".
            switch (generateEnum)
            {
                case GenerateEnum.Txt:
                    exportTextType = ".text";
                    break;
                case GenerateEnum.Vcf:
                    exportTextType = ".vcf";
                    break;
                case GenerateEnum.Html:
                    exportTextType = ".html";
                    break;
                case GenerateEnum.Csv:
                    exportTextType = ".csv";
                    break;
                case GenerateEnum.Other:
                    exportTextType = ".other";
                    break;
                default:
                    break;
            }
            return exportTextType;
        }
        /// <summary>
        /// 获取文件类型所对应的导出格式的枚举值
        /// </summary>
        /// <param name="scanDataType"></param>
        /// <param name="recoveryToMenu"></param>
        /// <returns></returns>
        public RecoveryFormat GetRecoveryFormatEnum(ScanDataType scanDataType, RecoveryToMenu recoveryToMenu)
        {
            // HTML is the fallback for None, Other and any menu value not tested below.
            RecoveryFormat recoveryFormatEnum = RecoveryFormat.HTML;
            // Only the ExportDir target consults the per-type formats. The device targets ignore
            // ExportFormat and do not trigger a settings load.
            if (recoveryToMenu == RecoveryToMenu.ExportDir)
            {
                if (ExportFormat == null || ExportFormat.Count == 0)
                {
                    InitRecoveryConfig();
                }
                GenerateEnum generateEnum = GenerateEnum.None;
                if (ExportFormat.ContainsKey(scanDataType))
                {
                    generateEnum = ExportFormat[scanDataType];
                }
                switch (generateEnum)
                {
                    case GenerateEnum.Html:
                        recoveryFormatEnum = RecoveryFormat.HTML;
                        break;
                    case GenerateEnum.Txt:
                        recoveryFormatEnum = RecoveryFormat.TEXT;
                        break;
                    case GenerateEnum.Csv:
                        recoveryFormatEnum = RecoveryFormat.CSV;
                        break;
                    case GenerateEnum.Vcf:
                        recoveryFormatEnum = RecoveryFormat.VCARD;
                        break;
                    default:
                        break;
                }
            }
            else if (recoveryToMenu == RecoveryToMenu.DDTDevice)
            {
                recoveryFormatEnum = RecoveryFormat.DDT;
            }
            else if (recoveryToMenu == RecoveryToMenu.CTDevice)
            {
                recoveryFormatEnum = RecoveryFormat.CT;
            }
            //记录导出路径,用于在repository(备份选中文件)的时候,刷新Export导出路径
            RecoveryBLL.Utility.RecoveryCaches.CreateInstence().ViewSetExportPath = ExportPath;
            return recoveryFormatEnum;
        }
    }
}
