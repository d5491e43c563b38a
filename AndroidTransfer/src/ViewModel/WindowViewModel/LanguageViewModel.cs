/*
 * Builds the list of available UI languages by scanning the subfolders of a language directory on
 * a background thread, then selects the entry matching the saved culture. Each subfolder that
 * holds both a .png flag and a .xaml resource file becomes an entry, named by the part of the xaml
 * file name before its first dot. If no folder qualifies, one built-in en-US entry is added, and
 * any en-us entry is moved to the front. Collection changes go through the WPF dispatcher, while
 * the selection is set from the worker thread once the scan ends. UpdateSoftWareLang later applies
 * the selected entry to LanguageResManager when it differs from the current culture.
 */
using AndroidTransfer.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    public class LanguageViewModel:ViewModelBase
    {
        /// <summary>
        /// 当前语言
        /// </summary>
        private string _currCultrue = "";
        /// <summary>
        /// Starts from the saved Culture setting. It raises no change notification, and
        /// SetCurrentLanguage writes "en-US" back into it when it is empty.
        /// </summary>
        public string CurrCultrue
        {
            get { return _currCultrue; }
            set { _currCultrue = value; }
        }

        /// <summary>
        /// Filled asynchronously by GetLanguageInfos, so it can still be empty right after the
        /// constructor returns.
        /// </summary>
        private ObservableCollection<LanguageDetailViewModel> _nationList = new ObservableCollection<LanguageDetailViewModel>();
        public ObservableCollection<LanguageDetailViewModel> NationList
        {
            get
            {
                return _nationList;
            }
            set
            {
                _nationList = value;
                this.OnPropertyChanged("NationList");
            }
        }
        /// <summary>
        /// Initializes a new instance of the LanguageViewModel class.
        /// </summary>
        public LanguageViewModel()
        {
            // The scan directory is LanguageResManager.LocalLangPath when that is set, otherwise a
            // "Language" folder under the startup path. If the startup path is empty, the path
            // stays "" and the scan is skipped, leaving only the fallback entry.
            CurrCultrue = Properties.Settings.Default.Culture;
            string languagePath = "";
            if (string.IsNullOrEmpty(LanguageResManager.LocalLangPath))
            {
                string startupPath = ToolsHelper.Tool.Tools.GetStartupPath();
                if (!string.IsNullOrEmpty(startupPath))
                {
                    languagePath = System.IO.Path.Combine(startupPath, "Language");
                }
            }
            else
            {
                languagePath = LanguageResManager.LocalLangPath;
            }

           
            // Returns at once; the list and the selection are filled in later by the worker
            // thread.
            GetLanguageInfos(languagePath);
        }

        private void GetLanguageInfos(string DirectoryPath)
        {
            Thread thread = new Thread(() =>
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Without an Application every dispatcher step is skipped, so the list is
                        // neither cleared nor filled and no language gets selected.
                        NationList.Clear();
                    });
                }

                if (!string.IsNullOrEmpty(DirectoryPath) && Directory.Exists(DirectoryPath))
                {
                    List<string> defaultSuppotLangs = new List<string>()
                    {
                        "en-us","fr-fr","ja-jp","de-de"
                    };
                    string[] directoryNames = Directory.GetDirectories(DirectoryPath);
                    if (directoryNames != null && directoryNames.Count() > 0)
                    {
                        foreach (var item in directoryNames)
                        {
                            // Only files directly inside each subfolder are examined; nested
                            // folders are ignored.
                            string[] allFiles = Directory.GetFiles(item);
                            if (allFiles != null && allFiles.Count() > 0)
                            {
                                string pngPath = "";
                                string xamlPath = "";
                                string languageName = "";
                                // If a folder holds several .png or .xaml files, the last one
                                // enumerated supplies the path.
                                foreach (var file in allFiles)
                                {
                                    // The suffix checks are case-sensitive, so a file ending in
                                    // ".PNG" or ".XAML" is not picked up.
                                    if (file.EndsWith(".png"))
                                    {
                                        pngPath = file;
                                    }
                                    else if (file.EndsWith(".xaml"))
                                    {
                                        FileInfo info = new FileInfo(file);
                                        string fullName = info.Name;
                                        if (!string.IsNullOrEmpty(fullName))
                                        {
                                            // For example, "fr-FR.Resource.xaml" splits into
                                            // "fr-FR", "Resource" and "xaml", so the language name
                                            // is "fr-FR".
                                            string[] nameSp = fullName.Split('.');
                                            if (nameSp != null && nameSp.Count() > 0)
                                            {
                                                languageName = nameSp[0];
                                            }
                                            // A name such as ".xaml" yields an empty first part,
                                            // and the continue then leaves xamlPath unset for that
                                            // file.
                                            if (string.IsNullOrEmpty(languageName))
                                            {
                                                continue;
                                            }
                                        }

                                        xamlPath = file;
                                    }
                                }

                                // A folder becomes an entry only when it has both a flag image and
                                // a resource file.
                                if (!string.IsNullOrEmpty(pngPath) && !string.IsNullOrEmpty(xamlPath))
                                {
                                    if (Application.Current != null)
                                    {
                                        // Invoke blocks the worker until the entry is added, so
                                        // the following count checks see every entry.
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            LanguageDetailViewModel detail = new LanguageDetailViewModel(languageName, pngPath, xamlPath);
                                            DirectoryInfo dInfo = new DirectoryInfo(item);
                                            // Uses only the folder's own name, not its full path.
                                            detail.CountryName = dInfo.Name;
                                            NationList.Add(detail);
                                        });

                                    }
                                }
                            }
                        }
                    }
                }

                // These fallback paths are application resource paths rather than files in the
                // scanned directory.
                if (NationList.Count == 0 && Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        string languageName = "en-US";
                        string pngPath = "/Resources/Image/LanguageSet/language_english.png";
                        string xamlPath = "/Resources/Langs/Resource.xaml";
                        NationList.Add(new LanguageDetailViewModel(languageName, pngPath, xamlPath));
                    });
                }

                if (NationList.Count != 0 && Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Matching lowercases the name, strips spaces and uses Contains, so
                        // "EN-US" or "en - US" both match; the first match wins.
                        var enDetailLa = NationList.FirstOrDefault(p => p.LanguageName.ToLower().Replace(" ", "").Contains("en-us"));
                        if (enDetailLa != null)
                        {
                            int index = NationList.IndexOf(enDetailLa);
                            // Move to index 0 puts English first in the list and changes nothing
                            // when it is already first.
                            NationList.Move(index, 0);
                        }
                    });
                }

                // Runs on the worker thread after every dispatcher call above has finished.
                SetCurrentLanguage();
            })
            {
                Name = "GetLanguageInfosThread"
            };

            thread.Start();
        }
        /// <summary>
        /// Selects the entry whose name equals CurrCultrue, ignoring case; a saved "ja-JP" selects
        /// an entry named "ja-jp". With no match it falls back to en-us, and with an empty list it
        /// does nothing.
        /// </summary>
        private void SetCurrentLanguage()
        {
            if (NationList != null && NationList.Count > 0)
            {
                if (string.IsNullOrEmpty(CurrCultrue))
                {
                    CurrCultrue = "en-US";
                }

                var langs = NationList.Where(n => n.LanguageName.ToLower() == CurrCultrue.ToLower());
                if (langs != null && langs.Count() > 0)
                {
                    LanguageDetailViewModel lang = langs.First();
                    if (lang != null)
                    {
                        // Only the first entry already selected is cleared before the new one is
                        // set.
                        var oldLang = NationList.Where(n => n.IsSelected == true);
                        if (oldLang != null && oldLang.Count() > 0)
                        {
                            oldLang.First().IsSelected = false;
                        }

                        lang.IsSelected = true;
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Switch language:" + lang.LanguageName);
                    }
                }
                else
                {
                    // If no entry is named en-us either, SetDefaultLang leaves the selection
                    // unchanged.
                    SetDefaultLang("en-us");
                }
            }
        }

        /// <summary>
        /// Selects the entry whose name equals langName, ignoring case, after clearing the first
        /// selected entry; it does nothing when no entry matches.
        /// </summary>
        private void SetDefaultLang(string langName)
        {
            var langs = NationList.Where(n => n.LanguageName.ToLower() == langName.ToLower());
            if (langs != null && langs.Count() > 0)
            {
                LanguageDetailViewModel lang = langs.First();
                if (lang != null)
                {
                    var oldLang = NationList.Where(n => n.IsSelected == true);
                    if (oldLang != null && oldLang.Count() > 0)
                    {
                        oldLang.First().IsSelected = false;
                    }
                }

                lang.IsSelected = true;
            }
        }
        /// <summary>
        /// Returns true only when the first selected entry's name differs from
        /// LanguageResManager.GetCultureValues(). The comparison is case-sensitive, so "en-us"
        /// against "en-US" counts as a change. ResourcePath is assigned before SetCurrCulture is
        /// called.
        /// </summary>
        public bool UpdateSoftWareLang()
        {
            bool isUpdateSoftWare = false;
            if (NationList != null && NationList.Count > 0)
            {
                var lanInfos = NationList.Where(n => n.IsSelected == true);
                if (lanInfos != null && lanInfos.Count() > 0)
                {
                    var item = lanInfos.First();
                    if (item != null && !string.IsNullOrEmpty(item.LanguageName))
                    {
                        string currLangName = LanguageResManager.GetCultureValues();
                        if (item.LanguageName != currLangName)
                        {
                            LanguageResManager.ResourcePath = item.ResourcePath;
                            LanguageResManager.SetCurrCulture(item.LanguageName);
                            isUpdateSoftWare = true;
                        }
                    }
                }
            }
            return isUpdateSoftWare;
        }
        /// <summary>
        /// 默认值
        /// </summary>
        public void DefaultValue()
        {
            // Looks for "en-US" with exact case and does not clear other selections. On an empty
            // list First() throws, and the exception is only logged.
            try
            {
                var enDetailLa = NationList.FirstOrDefault(p => p.LanguageName == "en-US");
                if (enDetailLa != null)
                {
                    enDetailLa.IsSelected = true;
                }
                else
                {
                    NationList.First().IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Set default language error" + ex.Message);
            }
        }
    }
}
