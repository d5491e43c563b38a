/*
 * Manages the application's localized WPF resources. A culture comes from the saved user setting
 * or, failing that, from the UI culture. The matching resource dictionary file is searched for
 * under the Language folder beside the executable and swapped into
 * Application.Current.Resources.MergedDictionaries, with the English file as the fallback when
 * loading fails. SetCurrCulture drives a switch: it resolves LocalLangPath once, calls
 * SwitchLangResource, empties the cached contact-service labels and saves the culture back to the
 * settings. The typed getters read any key through FindResource and return a default (empty
 * string, false, 0 or null) instead of throwing, and the buy-link builders combine the culture's
 * domain code with URL templates read from those resources.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities
{
    public static class LanguageResManager
    {
        /// <summary>
        /// The language folder path in the app folder.
        /// </summary>
        public static string LocalLangPath { get; set; }

        /// <summary>
        /// The current resource dictionary file path.
        /// </summary>
        public static string ResourcePath { get; set; }

        /// <summary>
        /// The current culture.
        /// </summary>
        public static string Culture { get; set; }

        /// <summary>
        /// If custom made version, the value is false, else is true.
        /// </summary>
        public static bool IcCustomMade { get { return _icCustomMade; } set { _icCustomMade = value; } }
        /// <summary>
        /// Backing field for IcCustomMade; it selects which of the two URL-building branches
        /// GetSoftwordBuyUrl takes.
        /// </summary>
        private static bool _icCustomMade = false;

        /// <summary>
        /// Maps the localized label of each instant-messaging service to a fixed service key.
        /// GetContactServiceName fills it lazily and SetCurrCulture empties it, so after a language
        /// switch the labels of the new language are used.
        /// </summary>
        private static Dictionary<string, string> serviceKeys = new Dictionary<string, string>();

        /// <summary>
        /// Get the current specified culture.
        /// </summary>
        public static void GetCultureSetting()
        {
            // Culture is reset first, so a failed settings read ends with an empty string and
            // falls through to the system-language branch below.
            Culture = string.Empty;

            try
            {
                Culture = AndroidTransfer.Properties.Settings.Default.Culture.Trim();
            }
            catch
            {
                Culture = "";
            }

            if (string.IsNullOrEmpty(Culture))
            {
                //如果为空，说明不是切换语言触发的该函数
                //用系统的语言作为默认的语言显示
                string systemLanguage = Thread.CurrentThread.CurrentUICulture.Name;
                // Only the first two tests use a bare prefix: "zh-TW" and "zh-CN" both become
                // zh-CN, and "ja-JP" becomes ja-JP. The French and German tests need the exact
                // region, so "fr-CA" or "de-AT" fall through to en-US.
                if (systemLanguage.Contains("zh-"))
                {
                    Culture = "zh-CN";
                }
                else if (systemLanguage.Contains("ja-"))
                {
                    Culture = "ja-JP";
                }
                else if (systemLanguage.Contains("fr-FR"))
                {
                    Culture = "fr-FR";
                }
                else if (systemLanguage.Contains("de-DE"))
                {
                    Culture = "de-DE";
                }
                else
                {
                    Culture = "en-US";
                }
            }
        }

        /// <summary>
        /// 依据国家不同获取对应的软件的购买地址
        /// </summary>
        /// <returns></returns>
        public static string GetSoftwordBuyUrl()
        {
            // Fills the second placeholder of the URL template in the standard branch.
            string productVersion = GetResourceValue("Product_Version");
            string url = "";
            // GetCultureDomainName also overwrites Culture with the saved setting as a side
            // effect.
            string tmpCulture = GetCultureDomainName();
            //非ic定制版本
            if (!IcCustomMade)
            {
                // The saved "zh-CN" yields the domain "zh", which is replaced by "com" before
                // formatting. Every other code, such as "fr" or "ar", is passed through unchanged.
                if(tmpCulture.Contains("ar"))
                {
                    url = GetResourceValue("Buy_Url_AR");
                }
                else if (tmpCulture.Contains("zh"))
                {
                    tmpCulture = "com";
                    url = GetResourceValue("Buy_Url");
                }
                else
                {
                    url = GetResourceValue("Buy_Url");
                }

                if (!string.IsNullOrEmpty(url))
                {
                    // Buy_Url and Buy_Url_AR are format strings: {0} receives the domain code and
                    // {1} the product version.
                    url = string.Format(url, tmpCulture, productVersion);
                }
                else
                {
                    // Without a template, a fixed link with only the version appended is used and
                    // the domain code is dropped.
                    url = string.Format("https://www.vendor.example/anytrans/buy-android-manager.htm?win{0}", productVersion);
                }
            }
            else
            {
                // The tag is computed before "zh" is rewritten to "com", so Chinese still gets its
                // own tag rather than the default one.
                string modeTag = GetICCustomModeTag(tmpCulture);

                if (tmpCulture.Contains("zh"))
                {
                    tmpCulture = "com";
                    url = GetResourceValue("Buy_Url");
                }
                else if (tmpCulture.Contains("ar"))
                {
                    url = GetResourceValue("Buy_Url_AR");
                }
                else
                {
                    url = GetResourceValue("Buy_Url");
                }

                if (!string.IsNullOrEmpty(url))
                {
                    // In this branch the second placeholder receives the partner tag instead of
                    // the product version.
                    url = string.Format(url, tmpCulture, modeTag);
                }
                else
                {
                    url = string.Format("https://www.vendor.example/anytrans/buy-android-manager.htm?{0}", "partnertag");
                }
            }

            return url;
        }

        /// <summary>
        /// 获取当前语言下的国家域名名称
        /// </summary>
        /// <returns></returns>
        public static string GetCultureDomainName()
        {
            // The saved setting is read again and Culture is overwritten. Unlike
            // GetCultureSetting, the system language is not consulted, so an empty setting gives
            // "com".
            Culture = string.Empty;

            try
            {
                Culture = AndroidTransfer.Properties.Settings.Default.Culture.Trim();
            }
            catch
            {
                Culture = "";
            }

            string domainName = "";

            // Substring tests run on the full culture string and the first match wins: "de-DE"
            // gives "de", "es-ES" gives "es", "ar-SA" gives "ar", and "en-US" or any unlisted
            // culture gives "com".
            if (string.IsNullOrEmpty(Culture))
            {
                domainName = "com";
            }
            else if (Culture.Contains("zh"))
            {
                domainName = "zh";
            }
            else if (Culture.Contains("ja"))
            {
                domainName = "jp";
            }
            else if (Culture.Contains("fr"))
            {
                domainName = "fr";
            }
            else if (Culture.Contains("de"))
            {
                domainName = "de";
            }
            else if (Culture.Contains("es"))
            {
                domainName = "es";
            }
            else if (Culture.Contains("ar"))
            {
                domainName = "ar";
            }
            else
            {
                domainName = "com";
            }

            return domainName;
        }

        /// <summary>
        /// Get the language saved in the user config file.
        /// </summary>
        /// <returns></returns>
        public static string GetCultureValues()
        {
            // Returns the raw, untrimmed setting, and returns "en-US" after logging the error only
            // when the read throws.
            string resultValue = "";
            try
            {
                resultValue = AndroidTransfer.Properties.Settings.Default.Culture;
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                resultValue = "en-US";
            }

            return resultValue;
        }

        /// <summary>
        /// Get the local language file path.
        /// </summary>
        private static void GetLocalLanguagePath()
        {
            // The WinForms startup path is tried first and the AppDomain base directory second. If
            // both fail, LocalLangPath stays unset and both file searches find nothing.
            string appStartupPath = "";
            try
            {
                appStartupPath = System.Windows.Forms.Application.StartupPath;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Application.StartupPath Error!" + ex.Message);
            }
            if (string.IsNullOrEmpty(appStartupPath))
            {
                try
                {
                    appStartupPath = AppDomain.CurrentDomain.BaseDirectory;
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("AppDomain.CurrentDomain.BaseDirectory Error!" + ex.Message);
                }
            }

            if (!string.IsNullOrEmpty(appStartupPath))
            {
                LocalLangPath = System.IO.Path.Combine(appStartupPath, "Language");
            }
        }

        /// <summary>
        /// 根据传递的语言串设置语言环境.
        /// </summary>
        /// <param name="cultureStr">语言区域串(如:en-us).</param>
        public static void SetCurrCulture(string cultureStr)
        {
            try
            {
                // The folder is resolved only on the first switch; later switches reuse it.
                if (string.IsNullOrEmpty(LocalLangPath))
                {
                    GetLocalLanguagePath();
                }

                List<ResourceDictionary> dirctionaryList = new List<ResourceDictionary>();
                // Without a running WPF application, nothing is switched, cached or saved.
                if (System.Windows.Application.Current != null && System.Windows.Application.Current.Resources != null)
                {
                    foreach (ResourceDictionary dictionary in System.Windows.Application.Current.Resources.MergedDictionaries)
                    {
                        // SwitchLangResource uses the copy as a guard: with no merged dictionaries
                        // at all, no language is loaded. The actual swap works on the live
                        // collection.
                        dirctionaryList.Add(dictionary);
                    }
                    SwitchLangResource(cultureStr, dirctionaryList);
                    // Labels cached for the previous language are dropped, so
                    // GetContactServiceName rebuilds them from the new resources.
                    serviceKeys.Clear();

                    // Culture and the saved setting are updated even when loading fell back to
                    // English, because SwitchLangResource reports no outcome.
                    Culture = cultureStr;
                    //写到配置文件里面，下次启动的时候读取该该语言资源.
                    SetCultureSetting();
                }
            }
            catch (System.Globalization.CultureNotFoundException ex)
            {
                // Only this exception type is logged here; any other exception thrown during the
                // switch reaches the caller.
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// cultureString : "en-US", "zh-CN"
        /// 根据语言字符串获取加载的资源文件路径.
        /// </summary>
        /// <param name="cultureString">语言环境.(中文简体：zh-CN,英文：en-US,日文：ja-JP)</param>
        /// <param name="dictionaryList">资源文件集合.</param>
        private static void SwitchLangResource(string cultureStr, List<ResourceDictionary> dictionaryList)
        {
            GetCultureValues();
            // An empty culture or an empty dictionary list leaves the current language resources
            // in place.
            if (string.IsNullOrEmpty(cultureStr))
            {
                return;
            }

            if (dictionaryList == null || dictionaryList.Count() == 0)
            {
                return;
            }

            ResourceDictionary currentDictionary = null;

            // The comparison is exact and case-sensitive: "en-US" loads the English file directly,
            // while "en-us" goes through the file search.
            if (cultureStr == "en-US")
            {
                //加载默认的资源内容.
                LoadDefaultLang(dictionaryList);
                return;
            }

            try
            {
                // A path set beforehand (the language window sets it) is used only when its file is
                // named for the requested culture; otherwise the file is searched again.
                if (string.IsNullOrEmpty(ResourcePath) || !Path.GetFileName(ResourcePath).StartsWith(cultureStr + "."))
                {
                    // Clearing the path before the search means a failed search leaves it empty,
                    // which leads to the English fallback below.
                    ResourcePath = string.Empty;
                    GetResourceFilePath(cultureStr);
                }

                if (!string.IsNullOrEmpty(ResourcePath))
                {
                    try
                    {
                        currentDictionary = new ResourceDictionary();
                        // Setting Source loads and parses the XAML file at that path. It throws
                        // for a missing or invalid file, and that exception is caught and logged.
                        Uri uri = new Uri(ResourcePath, UriKind.RelativeOrAbsolute);
                        currentDictionary.Source = uri;
                    }
                    catch (Exception ex)
                    {
                        currentDictionary = null;
                        LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                currentDictionary = null;
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

            // Old language dictionaries are removed only after the new one has loaded, so a failed
            // load never leaves the application without its current strings.
            if (null != currentDictionary)
            {
                //移除其他Language资源.
                RemoveOtherLang();

                System.Windows.Application.Current.Resources.MergedDictionaries.Add(currentDictionary);

                return;
            }

            //如果加载指定的语言失败，则加载默认en-US语言.
            LoadDefaultLang(dictionaryList);
        }

        /// <summary>
        /// 获取指定的资源路径.
        /// </summary>
        /// <param name="culture"></param>
        private static void GetResourceFilePath(string culture)
        {
            // Each direct subfolder of the Language folder is scanned, and the first file whose
            // name contains "<culture>.Resource" is used. For example, culture "ja-JP" matches any
            // file name containing "ja-JP.Resource". The match is case-sensitive.
            if (!string.IsNullOrEmpty(LocalLangPath) && Directory.Exists(LocalLangPath))
            {
                List<string> localLangList = new List<string>();
                localLangList.Add("en-us");
                localLangList.Add("fr-fr");
                localLangList.Add("ja-jp");
                localLangList.Add("de-de");

                string[] docList = Directory.GetDirectories(LocalLangPath);
                bool isLoadedLang = false;
                if (null != docList && docList.Count() > 0)
                {
                    foreach (string doc in docList)
                    {
                        // The flag stops the outer loop once a file was found. Folder order is
                        // whatever Directory.GetDirectories returns.
                        if (isLoadedLang)
                        {
                            break;
                        }

                        string[] fileList = Directory.GetFiles(doc);
                        if (fileList != null && fileList.Count() > 0)
                        {
                            //遍历文件列表判断是否包含指定的语言.
                            foreach (string file in fileList)
                            {
                                string fileName = new FileInfo(file).Name;
                                string targetName = string.Format("{0}.Resource",culture);
                                if (!string.IsNullOrEmpty(fileName) && fileName.Contains(targetName))
                                {
                                    ResourcePath = file;
                                    isLoadedLang = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 加载默认的资源内容.
        /// </summary>
        /// <param name="dictionaryList"></param>
        private static void LoadDefaultLang(List<ResourceDictionary> dictionaryList)
        {
            try
            {
                //验证是否存在本地的语言文件.
                string fileFullName = VerifyIsExistLocalResource();
                // With no English file found, nothing is removed or added and the current
                // dictionaries stay in place.
                if (!string.IsNullOrEmpty(fileFullName))
                {
                    ResourceDictionary rd = new ResourceDictionary();
                    Uri uri = new Uri(fileFullName, UriKind.RelativeOrAbsolute);
                    rd.Source = uri;

                    //移除其他Language资源.
                    RemoveOtherLang();

                    System.Windows.Application.Current.Resources.MergedDictionaries.Add(rd);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Load default resource failed, message:" + ex.Message);
            } 
        }

        /// <summary>
        /// 除去APP中的语言资源.
        /// </summary>
        private static void RemoveOtherLang()
        {
            // Any merged dictionary whose Source string contains a hyphen counts as a language
            // dictionary and is removed, whether or not it holds strings.
            Collection<ResourceDictionary> rList = System.Windows.Application.Current.Resources.MergedDictionaries;
            if (rList != null && rList.Count > 0)
            {
                //获取当前App中包含Language的资源字典列表.
                var dictionaryList = from r in rList
                                     where (r.Source != null && r.Source.OriginalString.Contains("-"))
                                     select r;

                if (dictionaryList != null && dictionaryList.Count() > 0)
                {
                    // The matches are copied first because the query enumerates MergedDictionaries
                    // itself, and removing items during that enumeration would invalidate it.
                    List<ResourceDictionary> languageList = new List<ResourceDictionary>();
                    foreach (ResourceDictionary d in dictionaryList)
                    {
                        languageList.Add(d);
                    }

                    if (languageList != null)
                    {
                        foreach (ResourceDictionary d in languageList)
                        {
                            if (System.Windows.Application.Current.Resources.MergedDictionaries.Contains(d))
                            {
                                System.Windows.Application.Current.Resources.MergedDictionaries.Remove(d);
                            }
                        }

                        languageList.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// 验证是否存在本地的资源文件(指定语言的).
        /// </summary>
        /// <returns>(返回空表示不存在，返回文件的全路径表示存在).</returns>
        private static string VerifyIsExistLocalResource()
        {
            string fileFullPath = "";
            // Only a subfolder named "english" (in any case) is searched. Within it, the last file
            // whose name contains "en-US.Resource" wins.
            if (!string.IsNullOrEmpty(LocalLangPath) && Directory.Exists(LocalLangPath))
            {
                string[] directoryList = Directory.GetDirectories(LocalLangPath);
                if (null != directoryList && directoryList.Count() > 0)
                {
                    foreach (string d in directoryList)
                    {
                        string directoryName = new DirectoryInfo(d).Name;
                        if (!string.IsNullOrEmpty(directoryName) && directoryName.ToLower() == "english")
                        {
                            string[] fileList = Directory.GetFiles(d);
                            if (fileList != null && fileList.Count() > 0)
                            {
                                foreach (string f in fileList)
                                {
                                    string fileName = new FileInfo(f).Name;
                                    if (!string.IsNullOrEmpty(fileName) && fileName.Contains("en-US.Resource"))
                                    {
                                        fileFullPath = f;
                                    }
                                }

                                // The break is reached only for an english folder that has files;
                                // an empty one lets the search continue with the next folder.
                                break;
                            }
                        }
                    }
                }
            }

            return fileFullPath;
        }

        /// <summary>
        /// Save the language being set in the user config file.
        /// </summary>
        public static void SetCultureSetting()
        {
            try
            {
                // Save writes the user settings to disk; a failure is logged and the in-memory
                // Culture is kept.
                AndroidTransfer.Properties.Settings.Default.Culture = Culture;
                AndroidTransfer.Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Get the specified resouce key value.
        /// </summary>
        /// <param name="ResourceName"></param>
        /// <returns></returns>
        public static bool GetBooleanValue(string ResourceName)
        {
            bool resultValue = false;
            try
            {
                if (System.Windows.Application.Current != null)
                {
                    // Convert.ToBoolean accepts a bool or a "True"/"False" string. A missing key
                    // makes FindResource throw, which yields false.
                    resultValue = Convert.ToBoolean(System.Windows.Application.Current.FindResource(ResourceName));
                }
            }
            catch
            {
                resultValue = false;
            }

            return resultValue;
        }

        /// <summary>
        /// 获取Brush值.
        /// </summary>
        /// <param name="ResourceName">资源字符串名称.</param>
        /// <returns></returns>
        public static Brush GetBrushValue(string ResourceName)
        {
            Brush bush = null;
            try
            {
                if (System.Windows.Application.Current != null)
                {
                    // A missing key and a resource that is not a Brush both give null.
                    bush = System.Windows.Application.Current.FindResource(ResourceName) as Brush;
                }
            }
            catch { }

            return bush;
        }

        /// <summary>
        /// Get the specified resouce key value.
        /// </summary>
        /// <param name="ResourceName"></param>
        /// <returns></returns>
        public static string GetResourceValue(string ResourceName)
        {
            string resultValue = "";
            try
            {
                // FindResource throws for a missing key and the exception is swallowed. Callers
                // therefore get "" for a missing key and cannot tell it apart from an empty value.
                if (!string.IsNullOrEmpty(ResourceName) && System.Windows.Application.Current != null)
                {
                    if (!string.IsNullOrEmpty(ResourceName))
                    {
                        resultValue = System.Windows.Application.Current.FindResource(ResourceName).ToString();
                    }
                }
            }
            catch
            {

            }

            return resultValue;
        }

        /// <summary>
        /// Get the specified boolean resouce key value.
        /// </summary>
        /// <param name="ResourceName"></param>
        /// <returns></returns>
        public static bool GetResourceBoolValue(string ResourceName)
        {
            bool showFailedCountList = false;
            try
            {
                if (System.Windows.Application.Current != null)
                {
                    object resObj = System.Windows.Application.Current.FindResource(ResourceName);
                    // Unlike GetBooleanValue, only a real bool resource counts here; the string
                    // "True" gives false.
                    if (resObj is bool)
                    {
                        showFailedCountList = (bool)resObj;
                    }
                }
            }
            catch
            {
                showFailedCountList = false;
            }
            
            return showFailedCountList;
        }

        /// <summary>
        /// 查找指定的资源.
        /// </summary>
        /// <param name="ResourceName"></param>
        /// <returns></returns>
        public static ImageSource GetImageSourceValue(string ResourceName)
        {
            ImageSource imgSource = null;
            try
            {
                if (System.Windows.Application.Current != null)
                {
                    imgSource = System.Windows.Application.Current.FindResource(ResourceName) as ImageSource;
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Find resource imagesource value exception:" + ex.Message);
            }

            return imgSource;
        }

        /// <summary>
        /// 查找指定的资源.
        /// </summary>
        /// <param name="ResourceName"></param>
        /// <returns></returns>
        public static double GetDoubleSourceValue(string ResourceName)
        {
            double doubleValue = 0;
            try
            {
                if (System.Windows.Application.Current != null)
                {
                    // Numeric resources or numeric strings are converted; a missing key or a
                    // failed conversion is logged and returns 0.
                    doubleValue = Convert.ToDouble(System.Windows.Application.Current.FindResource(ResourceName));
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Find resource double value exception:" + ex.Message);
            }

            return doubleValue;
        }

        /// <summary>
        /// 获取ic定制版本的区分标识
        /// </summary>
        /// <param name="domainName">国家编码</param>
        /// <returns></returns>
        public static string GetICCustomModeTag(string domainName)
        {
            // Works on the domain code from GetCultureDomainName with substring tests in this
            // order. "com" or any unlisted code gets the untagged default.
            if(domainName.Contains("zh"))
            {
                return "partnertag6";  
            }
            else if(domainName.Contains("jp"))
            {
                return "partnertag3";
            }
            else if(domainName.Contains("fr"))
            {
                return "partnertag2";
            }
            else if(domainName.Contains("de"))
            {
                return "partnertag1";
            }
            else if(domainName.Contains("es"))
            {
                return "partnertag4";
            }
            else if(domainName.Contains("ar"))
            {
                return "partnertag5";
            }
            else
            {
                return "partnertag";
            }
        }

        /// <summary>
        /// 获取联系人服务类型关键字.
        /// </summary>
        /// <param name="imserviceName"></param>
        /// <returns></returns>
        public static string GetContactServiceName(string imserviceName)
        {
            // An empty name returns "" before the table is built.
            if (string.IsNullOrEmpty(imserviceName))
            {
                return "";
            }
            
            // Filled with the labels of the language loaded at that moment; a language switch
            // empties the table so it is filled again. Each label must be distinct, because
            // Dictionary.Add throws on equal texts (for example two missing keys both giving ""),
            // and the throw leaves the table partly filled.
            if (serviceKeys == null || serviceKeys.Count == 0)
            {
                serviceKeys.Add(LanguageResManager.GetResourceValue("contact_id_28"), "aim");
                serviceKeys.Add(LanguageResManager.GetResourceValue("contact_id_29"), "googletalk");
                serviceKeys.Add(LanguageResManager.GetResourceValue("contact_id_30"), "yahoo");
                serviceKeys.Add(LanguageResManager.GetResourceValue("contact_id_31"), "msn");
                serviceKeys.Add(LanguageResManager.GetResourceValue("contact_id_32"), "icq");
                serviceKeys.Add(LanguageResManager.GetResourceValue("contact_id_33"), "jabber");
                serviceKeys.Add(LanguageResManager.GetResourceValue("contact_id_34"), "skype");
                serviceKeys.Add(LanguageResManager.GetResourceValue("contact_id_35"), "qq");
                serviceKeys.Add(LanguageResManager.GetResourceValue("contact_id_36"), "facebook");
                serviceKeys.Add(LanguageResManager.GetResourceValue("contact_id_37"), "gadugadu");
            }

            // The lookup is by exact localized label. Any unknown label maps to "aim", the same
            // key as the first entry.
            if (serviceKeys.ContainsKey(imserviceName))
            {
                return serviceKeys[imserviceName];
            }

            return "aim";
        }
    }
}
