/*
 * Reads the property-list file at PlistPath and turns its "win" section into update and
 * server-configuration models. InitAnalyzeConfig must run first, because it fills WinDict.
 * AnalyzeUpdateContent and AnalyzeConfigContent then each read one subsection of WinDict and
 * replace UpdateModel or ConfigDataModel with a new instance. Missing keys leave model defaults in
 * place, and values of an unexpected type are skipped through `as` casts rather than raising
 * errors. One shared instance comes from getInstence.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Model
{
    /// <summary>
    /// 保存Product.plist的数据
    /// </summary>
    public class AnalyzeConfig
    {
        private UpdateDataModel _updateModel;
        private ConfigModel _configDataModel;
        /// <summary>
        /// Holds the "win" dictionary from the plist. It stays null until InitAnalyzeConfig finds
        /// that key, and both Analyze methods do nothing while it is null or empty.
        /// </summary>
        private Dictionary<string, object> _winDict;
        private static AnalyzeConfig _instence;

        public string PlistPath
        {
            get { return _plistPath; }
            set { _plistPath = value; }
        }

        public UpdateDataModel UpdateModel
        {
            get { return _updateModel; }
            set { _updateModel = value; }
        }

        public ConfigModel ConfigDataModel
        {
            get { return _configDataModel; }
            set { _configDataModel = value; }
        }

        public Dictionary<string, object> WinDict
        {
            get { return _winDict; }
            set { _winDict = value; }
        }
        /// <summary>
        /// Starts empty, so InitAnalyzeConfig only logs until a caller sets this to an existing
        /// file.
        /// </summary>
        private string _plistPath = "";
        public AnalyzeConfig()
        {

        }
        /// <summary>
        /// The first call creates the instance and later calls return the same one.
        /// </summary>
        public static AnalyzeConfig getInstence()
        {
            if (_instence == null)
            {
                _instence = new AnalyzeConfig();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// If the root is not a dictionary or lacks "win", WinDict keeps whatever value it had
        /// before; it is not reset.
        /// </summary>
        public void InitAnalyzeConfig()
        {
            if (!string.IsNullOrEmpty(PlistPath) && File.Exists(PlistPath))
            {
                object resultObject = ToolsHelper.Plist.PListReadWrite.readPlist(PlistPath);
                if (resultObject != null)
                {
                    Dictionary<string, object> dict = resultObject as Dictionary<string, object>;
                    if (dict != null && dict.Count > 0)
                    {
                        if (dict.ContainsKey("win"))
                        {
                            // A "win" value that is not a dictionary turns into null here, which
                            // clears WinDict.
                            WinDict = dict["win"] as Dictionary<string, object>;
                        }
                    }
                }
            }
            else
            {
                // This log entry covers only a missing path or file. Parse results of the wrong
                // shape pass silently.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Download Files ConfigPlist Not Exist!");
            }
        }

        /// <summary>
        /// Expects "update" to hold a "product" dictionary (build, ios, itunes, min, version,
        /// isauto) and a "text" list of dictionaries with language, url and a text list.
        /// </summary>
        public void AnalyzeUpdateContent()
        {
            if (WinDict != null && WinDict.Count > 0)
            {
                if (WinDict.ContainsKey("update"))
                {
                    Dictionary<string, object> updateDict = WinDict["update"] as Dictionary<string, object>;
                    if (updateDict != null && updateDict.Count > 0)
                    {
                        // A new model is made only when "update" is a non-empty dictionary.
                        // Otherwise UpdateModel keeps its earlier value, which may be null.
                        UpdateModel = new UpdateDataModel();
                        if (updateDict.ContainsKey("product"))
                        {
                            Dictionary<string, object> product = updateDict["product"] as Dictionary<string, object>;
                            if (product != null && product.Count > 0)
                            {
                                if (product.ContainsKey("build"))
                                {
                                    UpdateModel.Build = product["build"] != null ? product["build"].ToString() : "";
                                }
                                if (product.ContainsKey("ios"))
                                {
                                    UpdateModel.IosVersion = product["ios"] != null ? product["ios"].ToString() : "";
                                }
                                if (product.ContainsKey("itunes"))
                                {
                                    UpdateModel.ITunesVersion = product["itunes"] != null ? product["itunes"].ToString() : "";
                                }
                                if (product.ContainsKey("min"))
                                {
                                    UpdateModel.SupportMinVersion = product["min"] != null ? product["min"].ToString() : "";
                                }
                                if (product.ContainsKey("version"))
                                {
                                    UpdateModel.Version = product["version"] != null ? product["version"].ToString() : "";
                                }
                                if (product.ContainsKey("isauto"))
                                {
                                    // A null value falls back to true, the same as the model
                                    // default. Convert.ToBoolean accepts a boolean or a
                                    // "true"/"false" string but throws FormatException for other
                                    // text.
                                    UpdateModel.IsAuto = product["isauto"] != null ? Convert.ToBoolean(product["isauto"]) : true;
                                }
                            }
                        }
                        if (updateDict.ContainsKey("text"))
                        {
                            List<object> textList = updateDict["text"] as List<object>;
                            if (textList != null && textList.Count > 0)
                            {
                                // Entries that are not dictionaries, or are empty, are skipped, so
                                // LanguageList can hold fewer items than the plist list.
                                foreach (object textObject in textList)
                                {
                                    Dictionary<string, object> textDict = textObject as Dictionary<string, object>;
                                    if (textDict != null && textDict.Count > 0)
                                    {
                                        LanguageModel model = new LanguageModel();
                                        if (textDict.ContainsKey("language"))
                                        {
                                            model.Language = textDict["language"] != null ? textDict["language"].ToString() : "";
                                        }
                                        if (textDict.ContainsKey("url"))
                                        {
                                            model.Url = textDict["url"] != null ? textDict["url"].ToString() : "";
                                        }
                                        if (textDict.ContainsKey("text"))
                                        {
                                            List<object> updateTextList = textDict["text"] as List<object>;
                                            if (updateTextList != null && updateTextList.Count > 0)
                                            {
                                                foreach (object updateText in updateTextList)
                                                {
                                                    // Each element is stored through ToString, so every
                                                    // element in the list must be non-null.
                                                    model.TextList.Add(updateText.ToString());
                                                }
                                                // Clears the list inside the parsed plist data after
                                                // copying it. A second call on the same WinDict
                                                // therefore finds this list empty and adds no text
                                                // lines for that language.
                                                updateTextList.Clear();
                                            }
                                        }
                                        // A model is added even when none of language, url or text
                                        // was present, leaving its empty defaults.
                                        UpdateModel.LanguageList.Add(model);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Logged only when "update" is missing. Nothing is logged when WinDict itself
                    // is null or empty.
                    ToolsHelper.SysLog.LogMessager.WriteInfo("No updates data!");
                }
            }
        }

        /// <summary>
        /// Expects "config" to hold a "serverkey" value and a "server" list, each item of which is
        /// stored through ToString.
        /// </summary>
        public void AnalyzeConfigContent()
        {
            if (WinDict != null && WinDict.Count > 0)
            {
                if (WinDict.ContainsKey("config"))
                {
                    Dictionary<string, object> configDict = WinDict["config"] as Dictionary<string, object>;

                    if (configDict != null && configDict.Count > 0)
                    {
                        // A new model is made only for a non-empty config dictionary. Otherwise
                        // ConfigDataModel keeps its earlier value.
                        ConfigDataModel = new ConfigModel();
                        if (configDict.ContainsKey("serverkey"))
                        {
                            ConfigDataModel.ServerKey = configDict["serverkey"] != null ? configDict["serverkey"].ToString() : "";
                        }
                        if (configDict.ContainsKey("server"))
                        {
                            List<object> serverDatas = configDict["server"] as List<object>;
                            if (serverDatas != null && serverDatas.Count > 0)
                            {
                                foreach (object serverData in serverDatas)
                                {
                                    ConfigDataModel.ServerList.Add(serverData.ToString());
                                }
                                // Clearing the parsed list means a second call on the same WinDict
                                // builds a ConfigModel with an empty ServerList.
                                serverDatas.Clear();
                            }
                        }
                    }
                }
            }
        }

    }
}
